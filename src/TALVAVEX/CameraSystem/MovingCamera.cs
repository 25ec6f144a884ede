/*
 * Drives a camera that trails a subject Transform in one of five framing modes, keeping four
 * MoveAnimation instances as smoothed state: a look-at point, the camera's offset from that point,
 * a heading vector, and an up vector for LookAt. Each LateUpdate, UpdateMovementTargets recomputes
 * the four goals from the subject's pose and the mode. UpdateMovementTransformation then steps the
 * animations and places and rotates the camera. ForcePosition snaps every animation to its goal
 * for an instant cut, and synch and forceTimer stop LateUpdate from smoothing over that cut. All
 * stepping uses unscaled time, so the camera keeps moving when Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Cymevik.Utility;

namespace TALVAVEX.CameraSystem
{
    public class MovingCamera : MonoBehaviour
    {
        public enum PositionMode
        {
            FollowPosition,
            ParallelToPosition,
            AbovePosition,
            CloseFollowPosition,
            InvertFollowPosition
        }

        /// <summary>
        /// Number of LateUpdate calls that still snap every animation to its goal; ForcePosition
        /// sets it to 2 and each LateUpdate subtracts one.
        /// </summary>
        float forceTimer = 0;
        public Transform Target;
        /// <summary>
        /// Subject for FollowPosition and CloseFollowPosition. Start and the one-argument SetMode
        /// reset it to Target; ParallelToPosition and AbovePosition read only Target.
        /// </summary>
        public Transform CustomTarget;
        /// <summary>
        /// Scales how far the camera sits from its subject; the per-mode cases below show worked
        /// values.
        /// </summary>
        public float DistanceFactor = 1;
        /// <summary>
        /// Camera position relative to the look-at point held by targetMovement; the camera is
        /// placed at the sum of the two.
        /// </summary>
        MoveAnimation positionOffset;
        MoveAnimation targetMovement;
        /// <summary>
        /// Animates a unit heading vector. Its low limits (speed 1, angle speed 0.5) make turns of
        /// the subject swing the view gradually.
        /// </summary>
        MoveAnimation targetDirection;
        /// <summary>
        /// Animates the up vector handed to Transform.LookAt.
        /// </summary>
        MoveAnimation alignmentAnimation;
        /// <summary>
        /// Set by ForcePosition so the next LateUpdate skips CameraLive once and does not overwrite
        /// the snapped offset with the camera's old position.
        /// </summary>
        public bool synch = false;
        public bool LeftSide = false;
        public PositionMode Mode;

        void Start()
        {
            CustomTarget = Target;
        }

        /// <summary>
        /// Cuts straight to the goals for the current mode and subject with no easing, for example
        /// after SetMode. forceTimer makes the next two LateUpdates snap again as well.
        /// </summary>
        public void ForcePosition()
        {
            synch = true;
            UpdateMovementTargets();
            positionOffset.Position = positionOffset.Target;
            targetMovement.Position = targetMovement.Target;
            targetDirection.Position = targetDirection.Target;
            alignmentAnimation.Position = alignmentAnimation.Target;
            UpdateMovementTransformation();
            forceTimer = 2;
        }

        void CameraLive()
        {

            UpdateMovementTargets();
            // Reseeds the offset animation from where the camera actually is relative to last
            // frame's look-at point. Any outside change to the transform is therefore eased from
            // rather than discarded.
            positionOffset.Position = transform.position - targetMovement.Position;
            UpdateMovementTransformation();
        }

        /// <summary>
        /// Creates the animations on first use and sets new goals for them. The setter flag marks
        /// that creation so each position is copied from its goal instead of animating out of zero.
        /// </summary>
        void UpdateMovementTargets()
        {
            bool setter = false;
            if (positionOffset == null)
            {
                // Constructor arguments are maximum speed, maximum acceleration, minimum
                // deceleration and maximum angle speed, in that order.
                positionOffset = new MoveAnimation(80, 160, 100, 80);
                setter = true;
            }
            if (targetMovement == null)
            {
                targetMovement = new MoveAnimation(4000, 800, 525, 400);
                setter = true;
            }
            if (targetDirection == null)
            {
                targetDirection = new MoveAnimation(1f, 2.5f, 1.5f, .5f);
                setter = true;
            }
            if (alignmentAnimation == null)
            {
                alignmentAnimation = new MoveAnimation(5f, 20f, 15f, 400f);
                setter = true;
            }





            Vector3 upNode;
            // This first switch picks the heading goal and a reference up vector. The follow modes
            // take both from CustomTarget; the other modes take them from Target.
            switch (this.Mode)
            {


                case PositionMode.FollowPosition:
                case PositionMode.CloseFollowPosition:
                    targetDirection.Target = (CustomTarget.forward).normalized;
                    upNode = CustomTarget.up;
                    break;
                case PositionMode.InvertFollowPosition:
                    targetDirection.Target = (Target.forward).normalized;
                    upNode = Target.up;
                    break;
                case PositionMode.ParallelToPosition:
                    targetDirection.Target = (Target.forward).normalized;
                    upNode = Target.up;
                    break;
                case PositionMode.AbovePosition:
                    targetDirection.Target = (Target.forward).normalized;
                    upNode = Target.up;
                    break;
                default:
                    upNode = Target.up;
                    break;
            }

            if (setter)
            {
                // On creation the heading starts at its goal, so the frame below is built from a
                // real direction on the first call.
                targetDirection.Position = targetDirection.Target;
            }

            Vector3 heading = targetDirection.Update(Time.unscaledDeltaTime).normalized;


            // Builds an orthonormal frame from the animated heading: right is perpendicular to the
            // reference up and the heading, and up is then recomputed perpendicular to both.
            Vector3 rightNode = Vector3.Cross(upNode, heading).normalized;
            upNode = Vector3.Cross(heading, rightNode).normalized;


            switch (this.Mode)
            {


                // Look-at point is 3 ahead of the subject. The offset reduces to
                // -15*DistanceFactor along heading plus a rise of 3+(1-DistanceFactor)*6. With
                // factor 1 the camera is 12 behind the subject and 3 up; with 0.5 it is 4.5 behind
                // and 6 up.
                case PositionMode.CloseFollowPosition:
                    targetMovement.Target = CustomTarget.position + heading * 3;
                    positionOffset.Target = CustomTarget.position - heading * (15 * DistanceFactor) + heading * 3 + new Vector3(0, 3 + (1 - DistanceFactor) * 6, 0) - targetMovement.Target;
                    // Up goal is perpendicular to the right vector and to the offset direction, so
                    // it tilts with the camera's elevation.
                    alignmentAnimation.Target = (Vector3.Cross(rightNode, positionOffset.Target.normalized));
                    break;


                // The two heading*5 terms cancel against the look-at point, leaving
                // -24*DistanceFactor along heading and a rise of 9+(1-DistanceFactor)*9. With
                // factor 1 the camera is 19 behind the subject and 9 up.
                case PositionMode.FollowPosition:
                    targetMovement.Target = CustomTarget.position + heading * 5;
                    positionOffset.Target = CustomTarget.position - heading * (24 * DistanceFactor) + heading * 5 + new Vector3(0, 9 + (1 - DistanceFactor) * 9, 0) - targetMovement.Target;
                    alignmentAnimation.Target = (Vector3.Cross(rightNode, positionOffset.Target.normalized));
                    break;

                case PositionMode.InvertFollowPosition:
                    targetMovement.Target = CustomTarget.position + (heading * 5);
                    // Reflecting -heading across the up normal flips its vertical part, so the
                    // offset is 45 along the heading with the vertical part negated, minus the 5
                    // of the look-at point, plus the rise. The camera sits ahead of the subject
                    // looking back, and DistanceFactor changes only the rise.
                    positionOffset.Target = CustomTarget.position - Vector3.Reflect(-heading, Vector3.up) * 45 + new Vector3(0, 3 + (1 - DistanceFactor) * 9, 0) - targetMovement.Target;
                    alignmentAnimation.Target = Vector3.Cross(rightNode, -positionOffset.Target.normalized);
                    break;

                // Camera sits beside Target, 10+18*DistanceFactor along the right vector (negative
                // on LeftSide) and 12 up; with factor 1 that is 28 sideways. It looks at Target
                // itself, with world up as its up goal.
                case PositionMode.ParallelToPosition:
                    targetMovement.Target = Target.position;
                    if (LeftSide)
                    {
                        positionOffset.Target = Target.position - rightNode * (10 + 18 * DistanceFactor);
                    }
                    else
                    {
                        positionOffset.Target = Target.position + rightNode * (10 + 18 * DistanceFactor);
                    }

                    positionOffset.Target += new Vector3(0, 12, 0) - targetMovement.Target;
                    alignmentAnimation.Target = Vector3.up;
                    break;

                case PositionMode.AbovePosition:
                    targetMovement.Target = Target.position + heading * 3;
                    // The look-at point terms cancel, leaving an offset of 5+35*DistanceFactor²
                    // along the frame's up. That is 40 units with factor 1 or 13.75 with 0.5.
                    positionOffset.Target = targetMovement.Target + upNode * (5 + 35 * DistanceFactor * DistanceFactor) - targetMovement.Target;
                    if (LeftSide)
                    {

                        // Up goal is the heading turned a quarter turn in the horizontal plane,
                        // one way or the other depending on LeftSide. Looking down from above, the
                        // direction of travel then runs sideways across the screen.
                        alignmentAnimation.Target = new Vector3(heading.z, 0, -heading.x);
                    }
                    else
                    {
                        alignmentAnimation.Target = new Vector3(-heading.z, 0, heading.x);
                    }
                    break;
            }


            // On first creation the remaining animations are snapped to their goals;
            // targetDirection was already snapped above.
            if (setter)
            {
                positionOffset.Position = positionOffset.Target;
                targetMovement.Position = targetMovement.Target;

                alignmentAnimation.Position = alignmentAnimation.Target;
            }
        }

        void UpdateMovementTransformation()
        {

            // The look-at point is stepped first because both the camera position and the LookAt
            // call use its new value.
            Vector3 targetPosition = targetMovement.Update(Time.unscaledDeltaTime);
            transform.position = positionOffset.Update(Time.unscaledDeltaTime) + targetPosition;
            transform.LookAt(targetPosition, alignmentAnimation.Update(Time.unscaledDeltaTime).normalized);
        }

        /// <summary>
        /// Runs after every Update, so the camera uses the subjects' poses from this frame.
        /// </summary>
        void LateUpdate()
        {
            // Needs a Camera component on this object. The global shader float _test is 20 only
            // for perspective ParallelToPosition; every other case sets it to 0 and resets the
            // near clip plane to 0.3.
            if (Mode == PositionMode.ParallelToPosition && !gameObject.GetComponent<Camera>().orthographic)
            {
                Shader.SetGlobalFloat("_test", 20);
            }
            else
            {
                Shader.SetGlobalFloat("_test", 0);
                gameObject.GetComponent<Camera>().nearClipPlane = 0.3f;
            }

            if (!synch)
            {
                CameraLive();

            }
            else
            {
                synch = false;
            }
            // After ForcePosition this snaps and places the camera again, so for two frames the
            // output is exactly the goals.
            if (forceTimer > 0)
            {
                positionOffset.Position = positionOffset.Target;
                targetMovement.Position = targetMovement.Target;
                targetDirection.Position = targetDirection.Target;
                alignmentAnimation.Position = alignmentAnimation.Target;
                UpdateMovementTransformation();
                forceTimer--;
            }
        }

        /// <summary>
        /// Switches mode and subject; the new framing is eased into unless ForcePosition is called.
        /// </summary>
        public void SetMode(PositionMode mode, Transform target)
        {
            Mode = mode;
            CustomTarget = target;
        }

        /// <summary>
        /// Switches mode and restores CustomTarget to Target.
        /// </summary>
        public void SetMode(PositionMode mode)
        {
            CustomTarget = Target;
            Mode = mode;
        }
    }




}//---Ende namespace
