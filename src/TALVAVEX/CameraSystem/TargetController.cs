/*
 * Moves a marker transform along behind one runner from PlaybackController.INSTANCE.horses, picked
 * by a zero-based targetIndex that swipes step through. LookAtFirst resolves the index to a runner
 * by rank: from the newest sample in live mode, or from the sample at the playback time in replay
 * mode. If no rank matches, it falls back to the runner nearest the finish, and it caches the
 * result in following. Update eases the marker toward that runner at height 3, and HardUpdate
 * places it at once. Filter, Filter2D and Filter3D are exponential smoothing helpers.
 */
using System;
using System.Linq;
using TALVAVEX.Playback;
using Cymevik.Utility;
using UnityEngine;

namespace TALVAVEX.CameraSystem
{
    public class TargetController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start; the last instance to start is the one held here.
        /// </summary>
        public static TargetController INSTANCE;

        /// <summary>
        /// Marker position at the end of the last smoothed step. It is the starting point for next
        /// frame's speed measurement.
        /// </summary>
        public Vector3 lastTarget = Vector3.zero;
        /// <summary>
        /// Zero until the first frame with a runner; that zero selects the seeding branch in
        /// Update.
        /// </summary>
        public Vector3 lastDirection = Vector3.zero;
        public float lastDistance = 0f;
        /// <summary>
        /// Smoothed speed estimate in units per second, starting at 14.
        /// </summary>
        public float speed = 14;
        public float targetSlider = 0.5f;
        public int _targetIndex = 0;
        public Transform following;
        /// <summary>
        /// LookAtFirst searches again once more than five seconds have passed since this moment.
        /// </summary>
        public System.DateTime lastChange;

        public int targetIndex
        {
            set
            {
                // Backdating by five seconds makes LookAtFirst's time test pass on any later call,
                // so the next lookup resolves the runner for the new index.
                _targetIndex = value;
                lastChange = System.DateTime.Now.AddSeconds(-5);
            }
            get
            {
                return _targetIndex;
            }
        }

        /// <summary>
        /// SmoothDamp's velocity state; it must persist between frames for the damping to work.
        /// </summary>
        public Vector3 positionVelocity = Vector3.zero;

        void Start()
        {
            targetSlider = 0f;
            INSTANCE = this;
            // Caps the frame rate at 50 for the whole application.
            Application.targetFrameRate = 50;
        }

        /// <summary>
        /// Puts the marker 3 units behind and 2 above the runner at once, facing along its forward.
        /// Does nothing when no runner is found.
        /// </summary>
        public void HardUpdate()
        {
            var first = LookAtFirst(targetIndex);
            if (first == null)
                return;
            transform.forward = first.forward;
            transform.position = first.position + transform.forward.normalized * -3 + new Vector3(0f, 2f, 0f);

        }
        void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            
                Gizmos.DrawSphere(transform.position, 0.25f);
        }

        void Update()
        {
            // Swipes move the index one place, kept within 0 to horses.Count - 1. Through the
            // setter they also force a new runner lookup.
            if (TouchController.swipeLeft)
            {
                if (targetIndex > 0)
                    targetIndex--;
            }
            if (TouchController.swipeRight)
            {
                if (targetIndex < PlaybackController.INSTANCE.horses.Count - 1)
                    targetIndex++;
            }
           

            // Still runs while paused, since a zero deltaTime passes as long as the unscaled time
            // is nonzero.
            if (Time.deltaTime != 0 || Time.unscaledTime != 0)
            {
                if (PlaybackController.INSTANCE.horses.Count > 0)
                {
                    // No runner to follow yet (none has samples, or all are out).
                    var first = LookAtFirst(targetIndex);
                    if (first == null)
                        return;
                    var target = first.position;

                    var ownForward = first.forward;

                    Vector3 direction = target;
                    // direction points along the runner's forward, with length equal to the
                    // marker's distance from the runner. It is zero only when the two coincide or
                    // the forward is zero, and then the frame is skipped.
                    direction = Vector3.Distance(direction, transform.position) * ownForward;

                    var directionLength = direction.magnitude;
                    if (directionLength > 0)
                    {
                        if (lastDirection != Vector3.zero)
                        {
                            // Only x and z are kept, smoothed with K 0.9, so the heading lies in
                            // the horizontal plane and changes slowly.
                            var x = Filter(lastDirection.x, direction.x, 0.9f);
                            var z = Filter(lastDirection.z, direction.z, 0.9f);

                            Vector2 dir = new Vector2(x, z);

                            float measuredSpeed;
                            // Speed is the distance from lastTarget to the runner divided by the
                            // frame time. While paused deltaTime is zero, so Time.fixedDeltaTime
                            // is used as divisor instead.
                            if (Time.timeScale > 0 && Time.deltaTime > 0)
                                measuredSpeed = ((lastTarget - target).magnitude) / Time.deltaTime;
                            else
                                measuredSpeed = ((lastTarget - target).magnitude) / Time.fixedDeltaTime;

                            // For example, speed 14 and a measured 24 give 0.9*14 + 0.1*24 = 15.
                            speed = Filter(speed, measuredSpeed, 0.9f);


                            dir = dir.normalized;

                            // direction becomes this frame's horizontal step at the smoothed speed
                            // and is stored as lastDirection for the next filter pass.
                            if (Time.timeScale > 0 && Time.deltaTime > 0)
                                direction = new Vector3(dir.x * speed * Time.deltaTime, 0, dir.y * speed * Time.deltaTime);
                            else
                                direction = new Vector3(dir.x * speed * Time.unscaledDeltaTime, 0, dir.y * speed * Time.unscaledDeltaTime);

                            // Blends the marker's forward toward the runner's forward through
                            // SplineHelper.VectorFilter with factor 0.05.
                            transform.forward = SplineHelper.VectorFilter(transform.forward, ownForward, 0.05f);


                            // Damps toward the runner's x and z at fixed height 3 with a 0.4 s
                            // smooth time. The paused branch passes unscaledDeltaTime explicitly,
                            // because the shorter overload uses scaled time and would stall.
                            if (Time.timeScale > 0 && Time.deltaTime > 0)
                                transform.position = Vector3.SmoothDamp(transform.position, new Vector3(target.x, 3f, target.z), ref positionVelocity, 0.4f);
                            else
                                transform.position = Vector3.SmoothDamp(transform.position, new Vector3(target.x, 3f, target.z), ref positionVelocity, 0.4f, Mathf.Infinity, Time.unscaledDeltaTime);

                            lastTarget = transform.position;
                            lastDirection = direction;
                        }
                        else
                        {
                            // Seeding branch: faces world +x, jumps onto the runner, and leaves
                            // lastDirection nonzero so the next frame takes the smoothing branch.
                            transform.LookAt(transform.position + new Vector3(10, 0, 0));
                            transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0));
                            transform.position = target;
                            lastDirection = new Vector3(0.25f, 0, 0);
                            lastTarget = transform.position + lastDirection;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-component form of Filter for 2D vectors; Filter3D does the same for three
        /// components.
        /// </summary>
        public static Vector2 Filter2D(Vector2 LastSet, Vector2 Input, float K)
        {
            float sinLerp_X = (K * LastSet.x) + ((1 - K) * Input.x);
            float sinLerp_Y = (K * LastSet.y) + ((1 - K) * Input.y);
            return new Vector2(sinLerp_X, sinLerp_Y);
        }

        public static Vector3 Filter3D(Vector3 LastSet, Vector3 Input, float K)
        {
            float sinLerp_X = (K * LastSet.x) + ((1 - K) * Input.x);
            float sinLerp_Y = (K * LastSet.y) + ((1 - K) * Input.y);
            float sinLerp_Z = (K * LastSet.z) + ((1 - K) * Input.z);
            return new Vector3(sinLerp_X, sinLerp_Y, sinLerp_Z);
        }

        /// <summary>
        /// Exponential smoothing in which K weights the previous value, so K 0.9 moves 10% toward
        /// Deg per call; for example, 10 and 20 give 11. K of 1 never moves, and K of 0 returns
        /// Deg.
        /// </summary>
        public static float Filter(float LastDeg, float Deg, float K)
        {//K < 1
            float sinLerp = (K * LastDeg) + ((1 - K) * Deg);
            return sinLerp;
        }
        /// <summary>
        /// Re-searches when nothing is cached, when the lastChange test passes, or when
        /// PlaybackController.hardUpdateFlag is set; otherwise it returns the cached following. Can
        /// return null when no runner qualifies.
        /// </summary>
        public Transform LookAtFirst(int index)
        {
            if (following == null || lastChange.AddSeconds(5) < System.DateTime.Now || PlaybackController.hardUpdateFlag)
            {
                Debug.LogError("Following = null");
                if (!PlaybackController.replayMode)
                {
                    try
                    {


                        // Live mode takes the first runner whose newest sample has rank index + 1
                        // and a state without "D". Any exception ends the search and is only
                        // logged.
                        foreach (var obj in PlaybackController.INSTANCE.horses)
                        {
                            if (obj.dataHorse.positionData.Count > 0)
                                if (!obj.dataHorse.positionData[obj.dataHorse.positionData.Count - 1].data.state.Contains("D"))
                                    if (obj.dataHorse.positionData[obj.dataHorse.positionData.Count - 1].data.rank == index + 1)
                                    {
                                        following = obj.transform;
                                        return obj.transform;
                                    }
                        }
                    }
                    catch
                    {
                        Debug.Log("TargetObject: Could not find an Object to follow.");
                    }

                    // This fallback runs only while following is null, so a runner cached earlier
                    // is kept. Otherwise it picks the qualifying runner with the smallest
                    // distanceToFinish in its newest sample.
                    var distanceToFinish = 1000000000d;
                    if (following == null)
                        foreach (var obj in PlaybackController.INSTANCE.horses)
                        {
                            if (obj.dataHorse.positionData.Count > 0)
                                if (!obj.dataHorse.positionData[obj.dataHorse.positionData.Count - 1].data.state.Contains("D"))
                                    if (obj.dataHorse.positionData[obj.dataHorse.positionData.Count - 1].data.distanceToFinish < distanceToFinish)
                                    {
                                        distanceToFinish = obj.dataHorse.positionData[obj.dataHorse.positionData.Count - 1].data.distanceToFinish;
                                        following = obj.transform;
                                    }
                        }
                    return following;
                }
                else
                {
                    try
                    {
                        // Replay uses the rank at the current playback time. A runner below y = 0
                        // with that rank is passed over: the wanted rank becomes the next one and
                        // targetIndex drops by one, which also renews the search on the next call.
                        // Runners are taken in rank order, so the next rank is still ahead.
                        int toRank = index;
                        // Runners without samples get key 0 and so come first in the ordering.
                        foreach (var obj in PlaybackController.INSTANCE.horses.OrderBy(o => o.dataHorse.positionData.Count > 0 ? o.dataHorse.GetData(PlaybackController.playbackTimeSpan).data.rank : 0))
                        {
                            if (obj.dataHorse.positionData.Count > 0)
                                if (obj.dataHorse.GetData(PlaybackController.playbackTimeSpan).data.rank == toRank + 1)
                                {
                                    if (obj.transform.position.y < 0)
                                    {
                                        if (targetIndex > 0)
                                            targetIndex--;

                                        toRank++;
                                    }
                                    else
                                    {
                                        following = obj.transform;
                                        return obj.transform;
                                    }
                                }
                        }
                    }
                    catch
                    {
                        Debug.Log("TargetObject: Could not find an Object to follow.");
                    }
                    // Replay fallback, run only when nothing is cached. It picks the runner
                    // nearest the finish at the playback time, skipping any whose first or newest
                    // sample state contains "D".
                    var d = 100000000d;
                    if (following == null)
                    {
                        Debug.LogError("Following still = null");
                        foreach (var obj in PlaybackController.INSTANCE.horses)
                        {
                            if (obj.dataHorse.positionData.Count > 0)
                            {
                                var currentDistance = obj.dataHorse.GetData(PlaybackController.playbackTimeSpan).data.distanceToFinish;
                                if (!obj.dataHorse.positionData[obj.dataHorse.positionData.Count - 1].data.state.Contains("D"))
                                    if (!obj.dataHorse.positionData[0].data.state.Contains("D"))
                                        if (currentDistance < d)
                                        {
                                            d = currentDistance;
                                            following = obj.transform;
                                        }

                            }
                        }
                    }
                    return following;
                }
            }
            else
            {
                return following;
            }
        }
    }
}
