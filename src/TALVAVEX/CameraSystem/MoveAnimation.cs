using UnityEngine;

namespace TALVAVEX.CameraSystem
{
    /// <summary>
    /// Moves a point toward a target that may change on every call. Speed, per-axis acceleration
    /// and turn rate are capped, and it brakes so it lands on the target without passing it.
    /// MovingCamera also runs it on unit direction vectors, which is why some of those speed
    /// settings are small.
    /// </summary>
    public class MoveAnimation
    {
        // Maximum movement speed as units per second. >0.
        private float maximumSpeed = 200;

        // Maximum angle speed as units per second. >0.
        private float maximumAngleSpeed = 2.0f;

        // Maximum movement acceleration as units per second per second. >0.
        private float maximumAcceleration = 400.0f;

        // Minimum movement deceleration as units per second per second. >0.
        private float minimumDeceleration = 250.0f;

        // Current movement position.
        private Vector3 position = Vector3.zero;

        // Current movement target.
        private Vector3 target = Vector3.zero;

        // Current movement velocity.
        private Vector3 velocity = Vector3.zero;

        // Current actual movement speed.
        private float currentSpeed = 0;

        /////////////////////////////////////
        // Constructors
        /////////////////////////////////////
        public MoveAnimation(float maximumSpeed = 4, float maximumAcceleration = 8, float minimumDeceleration = 5, float maximumAngleSpeed = 1)
        {
            // Arguments replace the field defaults, in the order speed, acceleration,
            // deceleration, angle speed. Deceleration must be above zero, because braking divides
            // by it.
            this.maximumSpeed = maximumSpeed;
            this.maximumAngleSpeed = maximumAngleSpeed;
            this.maximumAcceleration = maximumAcceleration;
            this.minimumDeceleration = minimumDeceleration;
        }

        /////////////////////////////////////
        // Properties
        /////////////////////////////////////
        // Position.
        public Vector3 Position
        {
            get { return position; }
            // Setting Position leaves velocity untouched, so after a snap the old motion carries
            // into the next step.
            set { position = value; }
        }

        // Target.
        public Vector3 Target
        {
            get { return target; }
            set { target = value; }
        }

        // Current velocity.
        public Vector3 Velocity
        {
            get { return velocity; }
        }

        // Current speed.
        public float CurrentSpeed
        {
            get { return currentSpeed; }
        }

        // Maximum speed.
        public float MaximumSpeed
        {
            get { return maximumSpeed; }
            set { maximumSpeed = value; }
        }

        // Maximum angle speed.
        public float MaximumAngleSpeed
        {
            get { return maximumAngleSpeed; }
            set { maximumAngleSpeed = value; }
        }

        // Maximum acceleration.
        public float MaximumAcceleration
        {
            get { return maximumAcceleration; }
            set { maximumAcceleration = value; }
        }

        // Minimum deceleration.
        public float MinimumDeceleration
        {
            get { return minimumDeceleration; }
            set { minimumDeceleration = value; }
        }

        /// <summary>
        /// Update the animation position by using the current animation parameters.
        /// This function may be called from both Update and FixedUpdate.
        /// </summary>
        /// <param name="deltaTime">The time in seconds since the last update.</param>
        /// <returns>The new animated position.</returns>
        public Vector3 Update(float deltaTime)
        {
            // Save previous velocity.
            Vector3 previousVelocity = velocity;

            // Calculate remaining distance.
            var remainDistanceVector = target - position;

            // If the target is not yet reached update position.
            if (remainDistanceVector.sqrMagnitude > 0)
            {
                // Calculate normalized direction towards target.
                var normTargetDir = remainDistanceVector.normalized;

                // Calculate velocity towards target.
                Vector3 targetVelocity = normTargetDir * maximumSpeed;

                // Apply deviation smoothing if velocity is not zero.
                if (velocity.sqrMagnitude > 0)
                {
                    // Get current normalized velocity.
                    var curVelDir = velocity.normalized;

                    // Find current angle.
                    var angle = Vector3.Angle(normTargetDir, curVelDir);

                    // If angle is significant adjust direction.
                    if (Mathf.Abs(angle) >= 0.001f)
                    {
                        // Find a vector perpendicular to the two normalized vectors.
                        var axis = Vector3.Cross(normTargetDir, curVelDir);

                        // Check if current direction is parallel to the direction towards the target. If so select any perpendicular axis.
                        if (axis.sqrMagnitude < 0.000001f)
                        {
                            // Select the convenient perpendicular axis based on specific parameters and pre-selected circumstances.
                            if (Mathf.Abs(normTargetDir.y) <= 0.99f)
                                axis = Vector3.up;
                            else
                                axis = Vector3.forward;
                        }
                        else
                        {
                            // The cross product is zero when velocity points straight away from
                            // the target, so a fixed axis is used instead: up, or forward when the
                            // target direction is near vertical.
                            axis.Normalize();
                        }

                        // Find axis angle.
                        float axisAngle;

                        // If angle < 0 then the angle has passed 0.
                        if (angle < 0)
                        {
                            axisAngle = maximumAngleSpeed * deltaTime;

                            // Limit angle so it cannot deviate into an opposite direction.
                            if (axisAngle > -angle)
                                axisAngle = -angle;
                        }
                        else
                        {
                            // Turns velocity toward the target by maximumAngleSpeed degrees per
                            // second, clamped so it never turns past the target direction; e.g. 2
                            // at 0.02 s is 0.04°.
                            axisAngle = -maximumAngleSpeed * deltaTime;

                            // Limit angle so it cannot deviate into an opposite direction.
                            if (axisAngle < -angle)
                                axisAngle = -angle;
                        }

                        // Change current velocity to new direction.
                        velocity = Quaternion.AngleAxis(axisAngle, axis) * velocity;
                    }
                }

                // Calculate steering force.
                Vector3 maxAcceleration = Vector3.one * maximumAcceleration;

                // Steer x velocity.
                if (velocity.x < targetVelocity.x)
                {
                    // Each axis gets maximumAcceleration scaled by how much of the target
                    // direction lies on it, and never passes the target velocity. An axis with a
                    // zero component gets no acceleration, so it is not steered here.
                    velocity.x = Mathf.Min(velocity.x + Mathf.Abs(normTargetDir.x) * maxAcceleration.x * deltaTime, targetVelocity.x);
                }
                else if (velocity.x > targetVelocity.x)
                {
                    velocity.x = Mathf.Max(velocity.x - Mathf.Abs(normTargetDir.x) * maxAcceleration.x * deltaTime, targetVelocity.x);
                }

                // Steer y velocity.
                if (velocity.y < targetVelocity.y)
                {
                    velocity.y = Mathf.Min(velocity.y + Mathf.Abs(normTargetDir.y) * maxAcceleration.y * deltaTime, targetVelocity.y);
                }
                else if (velocity.y > targetVelocity.y)
                {
                    velocity.y = Mathf.Max(velocity.y - Mathf.Abs(normTargetDir.y) * maxAcceleration.y * deltaTime, targetVelocity.y);
                }

                // Steer z velocity.
                if (velocity.z < targetVelocity.z)
                {
                    velocity.z = Mathf.Min(velocity.z + Mathf.Abs(normTargetDir.z) * maxAcceleration.z * deltaTime, targetVelocity.z);
                }
                else if (velocity.z > targetVelocity.z)
                {
                    velocity.z = Mathf.Max(velocity.z - Mathf.Abs(normTargetDir.z) * maxAcceleration.z * deltaTime, targetVelocity.z);
                }

                // Calculate current speed.
                currentSpeed = velocity.magnitude;

                // Calculate brake slowing distance when the target is reached.
                var slowingDistance = currentSpeed * currentSpeed / (2.0f * minimumDeceleration);

                // Update estimated time of arrival.
                var estimatedTimeOfArrival = currentSpeed / minimumDeceleration;

                // Calculate slowing-down velocity when there is not enough movement space left.
                if (remainDistanceVector.magnitude <= slowingDistance)
                {
                    // Braking distance is v²/(2·deceleration), e.g. speed 100 and deceleration 250
                    // give 20 units. Inside it the speed becomes √(2·deceleration·remaining),
                    // which is never above the current speed; 5 units left gives 50.
                    currentSpeed = Mathf.Sqrt(2.0f * minimumDeceleration * remainDistanceVector.magnitude);
                    velocity = velocity.normalized * currentSpeed;
                }
                else
                {
                    // Estimate new estimated arrival time.
                    estimatedTimeOfArrival += (remainDistanceVector.magnitude - slowingDistance) / currentSpeed;
                }

                // Calculate actual movement for current frame.
                var movement = velocity * deltaTime;

                // Update position while not passing the target.
                if (movement.sqrMagnitude < remainDistanceVector.sqrMagnitude)
                {
                    position += movement;
                }
                else
                {
                    // A step that would reach or pass the target lands exactly on it. Velocity
                    // stays until the next call finds no distance left.
                    position = target;
                    currentSpeed = 0;
                    estimatedTimeOfArrival = 0;
                }
            }
            else
            {
                currentSpeed = 0;
                // Calculate estimated arrival time.
                float estimatedTimeOfArrival = 0;
                // With no distance left, velocity is cleared before the filter below runs.
                velocity = Vector3.zero;
            }

            // Additional insurance
            velocity = Cymevik.Utility.SplineHelper.VectorFilter(previousVelocity, velocity, 0.9999f);
            // Return updated position.
            return position;
        }

    }


}//---End namespace
