/*
 * Holds one horse's race data: its info and state, the time-stamped position samples and
 * intermediate times that DataManager appends, jockey and trainer, final time and rank, and UI
 * references. Most time-based getters turn an elapsed time, measured from
 * PlaybackController.playbackBegin, into a sample index through FindIndex or FindIndexLive and
 * return that sample or a position smoothed over neighbouring samples and interpolated between
 * them. For replay data, AddPositionData marks the samples at the race start and FILTER_TIME
 * seconds later, and FilterPositionData can then rebuild the samples up to the second mark as a
 * smooth acceleration from altStartPosition. FindIndex keeps its last query and result in
 * fi_lastTicks and fi_lastIndex to shortcut repeated or nearby queries.
 */
using TALVAVEX.IXTEZO.UI;
using Cymevik.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.Playback
{
    /// <summary>
    /// Pairs a LiveData frame with the race's sinceStart value read when the frame was added.
    /// </summary>
    public class PosData
    {
        public TimeSpan sincestart;
        public LiveData data;
    }
    public class HRHorse
    {

        public enum HorseState { ACK, DNT, DNS, DNF, NR, R}
        //UI data
        public StandingContainer LEFT_STANDING;
        public StandingContainer RIGHT_STANDING;
        public Silk SILK_BUTTON;
        public DataBubble BUBBLE;



        public bool start_filtered = false;
        public PosData start_posData;
        public PosData start_plus_posData;
        /// <summary>
        /// Seconds after startStamp at which AddPositionData marks the second reference sample.
        /// </summary>
        public static int FILTER_TIME = 10;
        /// <summary>
        /// Straight-line distance from altStartPosition to the start-plus sample; throws until
        /// start_plus_posData is set.
        /// </summary>
        public float start_plus_distance => Vector3.Distance(start_plus_posData.data.position, altStartPosition);
        public float distanceTraveled;
        /// <summary>
        /// (-1,-1,-1) means unset; FilterPositionData does nothing until this is changed.
        /// </summary>
        public Vector3 altStartPosition = -1 * Vector3.one;
        public int startIndex;
        public int startPlusIndex;
        /// <summary>
        /// Keeps the -1 sentinel until FilterPositionData copies the sample 50 after startIndex.
        /// </summary>
        public Vector3 realStartPosition = -1 * Vector3.one;
        /// <summary>
        /// Samples averaged by the smoothing overloads; only SetSmoothLength changes it after
        /// construction.
        /// </summary>
        public int smoothingLength { get; protected set; }
        public PosData last_posData;
        public IntermediateTime last_interData;
        public PosData last_Interval_posData;
        public HorseInfo info;
        public HorseState state;
        public string id
        {
            get
            {
                if (info != null)
                {
                    return info.id;
                }
                return "N/A";
            }
        }
        public List<PosData> positionData;
        public List<IntermediateTime> interTimes;
        public JockeyInfo jockey;
        public TrainerInfo trainer;
        public string jockeyName
        {
            get
            {
                if (jockey != null)
                {
                    return jockey.name;
                }
                return "unknown";
            }
        }
        public string trainerName
        {
            get
            {
                if (trainer != null)
                {
                    return trainer.name;
                }
                return "unknown";
            }
        }
        public GameObject referenceHorse;
        /// <summary>
        /// One hour stands for no finish time until AddFinishListReplay sets it; finalRank -1
        /// likewise means no rank yet.
        /// </summary>
        public TimeSpan finalTime = new TimeSpan(1, 0, 0);
        public int finalRank = -1;

        /// <summary>
        /// FindIndex cache: the last queried tick value and the index it produced, -1 after a
        /// failed search.
        /// </summary>
        public long fi_lastTicks = -1;
        public int fi_lastIndex = -1;
        /// <summary>
        /// Guards positionData between DataManager.AddFrame and GetPositionLive(int).
        /// </summary>
        public object locking = new object();

        public HRHorse(HorseInfo horseInfo)
        {
            // The checks run in this order and each match overwrites the last, so a state holding
            // several codes ends as DNS over DNF over DNT over NR; with no match the state stays
            // ACK, the enum's default.
            if (horseInfo.state.ToUpper().Contains("NR"))
            {
                state = HorseState.NR;
            }
            if (horseInfo.state.ToUpper().Contains("DNT"))
            {
                state = HorseState.DNT;
            }
            if (horseInfo.state.ToUpper().Contains("DNF"))
            {
                state = HorseState.DNF;
            }
            if (horseInfo.state.ToUpper().Contains("DNS"))
            {
                state = HorseState.DNS;
            }

            // last_posData starts as a PosData with null data rather than as null.
            last_posData = new PosData()
            {
                data = null
            };
            smoothingLength = 10;
            info = horseInfo;
            positionData = new List<PosData>();
            interTimes = new List<IntermediateTime>();
        }

        public void FilterPositionData()
        {
            // Runs once, after AddPositionData has set startIndex and startPlusIndex and
            // altStartPosition has been assigned. Samples from startIndex up to startPlusIndex are
            // rebuilt along the line from altStartPosition toward the start-plus sample, step k
            // having length C1 + k*C2, so n steps cover n*C1 + n(n+1)/2*C2.
            if (!start_filtered)
            {
                if (altStartPosition != -1 * Vector3.one)
                {
                    Vector3 outputDir = (start_plus_posData.data.position - altStartPosition).normalized;
                    // Reads startPlusIndex + 1, and a line below reads startIndex + 50, so enough
                    // samples must exist past both.
                    float normalDist = Vector3.Distance(positionData[startPlusIndex].data.position, positionData[startPlusIndex + 1].data.position);

                    int indexDist = startPlusIndex - startIndex;
                    // C2 and C1 are solved so that indexDist steps cover exactly
                    // start_plus_distance and the next step equals normalDist, the real spacing
                    // just after start-plus; e.g. indexDist 4, normalDist 1 and distance 2 give C2
                    // 0.2 and C1 0, steps 0.2, 0.4, 0.6, 0.8 summing to 2, then 1.0.
                    float C2 = -2 * (start_plus_distance - indexDist * normalDist) / (indexDist * indexDist + indexDist);
                    float C1 = normalDist - (indexDist + 1) * C2;
                    // Read before the loops rewrite positions, so it keeps the received value.
                    realStartPosition = positionData[startIndex + 50].data.position;
                    // n starts at 0, so the first rebuilt sample sits on altStartPosition; the
                    // sample at startPlusIndex keeps its received position. Positions are written
                    // into the stored LiveData objects.
                    for (int i = startIndex; i < startPlusIndex; i++)
                    {
                        int n = i - startIndex;
                        Vector3 traveled = n * outputDir * C1 + outputDir * (n * (n + 1)) / 2 * C2;
                        positionData[i].data.position = altStartPosition + traveled;
                    }
                    // Samples before the start are pinned to altStartPosition and take the CoG of
                    // the start-plus sample.
                    for (int i = 0; i < startIndex; i++)
                    {
                        positionData[i].data.position = altStartPosition;
                        positionData[i].data.CoG = positionData[startPlusIndex].data.CoG;
                    }
                    start_filtered = true;
                }

            }

        }
        /// <summary>
        /// Reads the start stamp from ConnectionManager.dataManager.replayRace, so it works only
        /// for replay data. The start and start+FILTER_TIME indices are the first samples at or
        /// after each boundary.
        /// </summary>
        public void AddPositionData(PosData pD)
        {
            // With no earlier sample there is nothing to compare, so the first sample is never
            // marked.
            if (positionData.Count > 0)
            {
                // A boundary counts as crossed when the previous sample lies before it and the new
                // one at or after it; e.g. startStamp 10.0 s, previous 9.9 s and new 10.1 s make
                // the new sample the start, its index being Count before the Add below.
                if (positionData[positionData.Count - 1].data.stamp < Default.ConnectionManager.dataManager.replayRace.startStamp && pD.data.stamp >= Default.ConnectionManager.dataManager.replayRace.startStamp)
                {
                    startIndex = positionData.Count;
                    start_posData = pD;
                }

                if (positionData[positionData.Count - 1].data.stamp < Default.ConnectionManager.dataManager.replayRace.startStamp.AddSeconds(FILTER_TIME) && pD.data.stamp >= Default.ConnectionManager.dataManager.replayRace.startStamp.AddSeconds(FILTER_TIME))
                {
                    start_plus_posData = pD;
                    startPlusIndex = positionData.Count;
                }
            }

            positionData.Add(pD);

        }
        /// <summary>
        /// Non-positive lengths are rejected and leave smoothingLength unchanged.
        /// </summary>
        public bool SetSmoothLength(int length)
        {
            if (length > 0)
            {
                smoothingLength = length;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both checks measure from playbackBegin; the last two samples are never returned.
        /// </summary>
        public UnityEngine.Vector3 GetPositionSharp(TimeSpan elapsed)
        {
            // When nothing matches, the result is Vector3.zero, not the newest position.
            for (int i = 0; i < positionData.Count - 2; i++)
            {
                if (positionData[i].data.stamp - PlaybackController.playbackBegin <= elapsed && positionData[i + 1].data.stamp - PlaybackController.playbackBegin > elapsed)
                {
                    return positionData[i].data.position;
                }
            }
            return Vector3.zero;
        }
        public float GetCoG(TimeSpan elapsed)
        {
            // Falls back to the newest sample's CoG when FindIndex finds no interval; GetSoG falls
            // back to 0 instead.
            int index = FindIndex(elapsed.Ticks);
            if (index >= 0)
            {
                return positionData[index].data.CoG;
            }
            return positionData[positionData.Count - 1].data.CoG;
        }
        /// <summary>
        /// Live readers use the newest sample and need at least one.
        /// </summary>
        public float GetCoGLive()
        {
            return positionData[positionData.Count - 1].data.CoG;
        }
        public float GetSoG(TimeSpan elapsed)
        {
            int index = FindIndex(elapsed.Ticks);
            if (index >= 0)
            {
                return (float)positionData[index].data.SoG;
            }
            return 0;

        }
        public float GetSoGLive()
        {
            return (float)positionData[positionData.Count - 1].data.SoG;
        }

        public int GetInterIndex(TimeSpan elapsed)
        {
            // Returns the highest index whose stamp lies before elapsed, or -1 when none does.
            int result = -1;
            for (int i = 0; i < interTimes.Count; i++)
            {
                if (interTimes[i].stamp - PlaybackController.playbackBegin < elapsed)
                {
                    result = i;
                }
            }
            return result;
        }
        public int GetInterIndexLive(TimeSpan elapsed)
        {
            // Unlike GetInterIndex, the last entry is never considered and 0 comes back when
            // nothing qualifies.
            int elapsedIndex = 0;
            for (int i = 0; i < interTimes.Count - 1; i++)
            {

                if (interTimes[i].stamp - PlaybackController.playbackBegin < elapsed)
                {
                    elapsedIndex = i;
                }
            }
            return elapsedIndex;
        }
        [Obsolete]
        public int GetPositionIndex(TimeSpan elapsed)
        {
            // Same scan as GetPositionSharp but returning the index, 0 when nothing matches.
            for (int i = 0; i < positionData.Count - 2; i++)
            {
                if (positionData[i].data.stamp - PlaybackController.playbackBegin <= elapsed && positionData[i + 1].data.stamp - PlaybackController.playbackBegin > elapsed)
                {
                    return i;
                }
            }
            return 0;
        }
        public PosData GetData(TimeSpan elapsed)
        {

            // Falls back to the newest sample when FindIndex fails.
            int index = FindIndex(elapsed.Ticks);
            if (index != -1)
            {
                return positionData[index];
            }
            return positionData[positionData.Count - 1];
        }

        public UnityEngine.Vector3 GetPositionDiscrete(TimeSpan elapsed)
        {
            int index = FindIndex(elapsed.Ticks);
            if (index >= 0)
            {

                // myDeltaT is the share of the gap between samples index and index+1 that elapsed
                // has covered; e.g. samples at 2.0 s and 2.2 s after playbackBegin and elapsed
                // 2.05 s give 0.25.
                float myDeltaT = (float)((elapsed - (positionData[index].data.stamp - PlaybackController.playbackBegin)).TotalMilliseconds / (positionData[index + 1].data.stamp - positionData[index].data.stamp).TotalMilliseconds);
                return SplineHelper.GetSimpleData(positionData[index].data.position, positionData[index + 1].data.position, myDeltaT);
            }
            return positionData[positionData.Count - 1].data.position;
        }
        public UnityEngine.Vector3 GetPositionLive()
        {
            return GetPositionLive(smoothingLength);
        }
        public UnityEngine.Vector3 GetPositionLive(int NoF)
        {
            if (positionData != null)
            {
                if (positionData.Count > 0)
                {
                    {
                        try
                        {

                            // Averages the newest NoF positions under the lock, e.g. NoF 10 with
                            // 25 samples averages indices 15 to 24; with NoF or fewer samples, or
                            // on an exception, the newest position comes back unsmoothed.
                            if (positionData.Count > NoF)
                            {
                                Vector3 result = Vector3.zero;
                                lock (locking)
                                {
                                    for (int i = 0; i < NoF; i++)
                                    {
                                        result += positionData[positionData.Count - (1 + i)].data.position;
                                    }
                                }
                                result /= NoF;
                                return result;
                            }
                            return positionData[positionData.Count - 1].data.position;
                        }
                        catch (Exception)
                        {
                            return positionData[positionData.Count - 1].data.position;
                        }
                    }
                }
                // An empty list gives the origin.
                return new Vector3(0, 0, 0);
            }
            else
            {
                return new Vector3(0, 0, 0);
            }
        }

        public UnityEngine.Vector3 GetPositionLive(TimeSpan elapsed)
        {

            return GetPositionLive(elapsed, smoothingLength);
        }
        public UnityEngine.Vector3 GetPositionLive(TimeSpan elapsed, int NoF)
        {
            int index = FindIndexLive(elapsed.Ticks);
            if (index >= 0)
            {
                // The window reaches NoF/2 samples back from index; clamping the start does not
                // move the end, so near the beginning it shrinks, e.g. index 2 and NoF 10 give
                // samples 0 to 7.
                int startIndex = index - NoF / 2;
                int endIndex = startIndex + NoF;
                if (startIndex < 0)
                {
                    startIndex = 0;
                }
                if (endIndex >= positionData.Count)
                {
                    endIndex = positionData.Count - 1;
                }
                // Reads index + 1, so index must be below the last sample, as FindIndexLive
                // returns it.
                float myDeltaT = (float)((elapsed - (positionData[index].data.stamp - PlaybackController.playbackBegin)).TotalMilliseconds / (positionData[index + 1].data.stamp - positionData[index].data.stamp).TotalMilliseconds);

                float divider = 1;
                Vector3 found;
                Vector3 next = Vector3.zero;

                // The loop reuses index, which is why myDeltaT is computed first. divider ends as
                // endIndex - startIndex, so found is the mean of startIndex..endIndex-1 and next
                // the mean one sample later; e.g. index 20 and NoF 10 average 15-24 and 16-25, and
                // myDeltaT blends the two.
                for (index = startIndex + 1; index < endIndex; index++)
                {
                    next += positionData[index].data.position;
                    divider++;
                }
                found = (positionData[startIndex].data.position + next) / divider;
                next += positionData[endIndex].data.position;
                next /= divider;
                Vector3 result = SplineHelper.GetSimpleData(found, next, myDeltaT);
                return result;
            }
            return positionData[positionData.Count - 1].data.position;
        }
        public UnityEngine.Vector3 GetPosition(TimeSpan elapsed)
        {
            return GetPosition(elapsed, smoothingLength);
        }

        public UnityEngine.Vector3 GetPosition(TimeSpan elapsed, int NoF)
        {
            // Same windowed smoothing as GetPositionLive(TimeSpan, int), but located through the
            // cached FindIndex.
            int index = FindIndex(elapsed.Ticks);
            if (index >= 0)
            {
                int startIndex = index - NoF / 2;
                int endIndex = startIndex + NoF;
                if (startIndex < 0)
                {
                    startIndex = 0;
                }
                if (endIndex >= positionData.Count)
                {
                    endIndex = positionData.Count - 1;
                }
                float myDeltaT = (float)((elapsed - (positionData[index].data.stamp - PlaybackController.playbackBegin)).TotalMilliseconds / (positionData[index + 1].data.stamp - positionData[index].data.stamp).TotalMilliseconds);

                float divider = 1;
                Vector3 found;
                Vector3 next = Vector3.zero;
                for (index = startIndex + 1; index < endIndex; index++)
                {
                    next += positionData[index].data.position;
                    divider++;
                }
                found = (positionData[startIndex].data.position + next) / divider;
                next += positionData[endIndex].data.position;
                next /= divider;
                Vector3 result = SplineHelper.GetSimpleData(found, next, myDeltaT);
                return result;
            }
            return positionData[positionData.Count - 1].data.position;
        }


        private int FindIndexLive(long ticks)
        {
            long startTicks = positionData[0].data.stamp.Ticks;
            long endTicks = positionData[positionData.Count - 1].data.stamp.Ticks;
            long deltaTicks = endTicks - startTicks;
            if (deltaTicks == 0)
            {
                return -1;
            }

            // Guesses the index by assuming evenly spaced samples that begin at playbackBegin,
            // e.g. 100 samples over 20 s and elapsed 5 s give 25, then walks to the interval with
            // stamp[i] <= time < stamp[i+1].
            int index = (int)(ticks * positionData.Count / deltaTicks);
            if (index > positionData.Count - 1)
            {
                index = positionData.Count - 1;
            }
            if (index < 0)
            {
                index = 0;
            }

            // The guess works on elapsed ticks, while the comparisons below need absolute stamps,
            // so playbackBegin is added only after guessing.
            ticks += PlaybackController.playbackBegin.Ticks;
            if (positionData[index].data.stamp.Ticks > ticks)
            {
                // The backward walk never tests index 0 and the forward walk stops below Count-2;
                // when neither finds the interval, -1 sends callers to their fallback.
                for (; index > 0; index--)
                {
                    if (positionData[index].data.stamp.Ticks <= ticks && positionData[index + 1].data.stamp.Ticks > ticks)
                    {
                        return index;
                    }
                }
            }
            else
            {
                for (; index < positionData.Count - 2; index++)
                {
                    if (positionData[index].data.stamp.Ticks <= ticks && positionData[index + 1].data.stamp.Ticks > ticks)
                    {
                        return index;
                    }
                }
            }
            return -1;
        }

        private int FindIndex(long ticks)
        {
            // A repeated query for the same ticks, as when several getters read one frame, returns
            // the cached result, -1 included, without searching.
            if (fi_lastTicks == ticks)
            {
                return fi_lastIndex;
            }
            if (fi_lastIndex != -1 && positionData[fi_lastIndex].data.stamp.Ticks <= ticks && positionData[fi_lastIndex + 1].data.stamp.Ticks > ticks)
            {
                return fi_lastIndex;
            }
            long startTicks = positionData[0].data.stamp.Ticks;
            long endTicks = positionData[positionData.Count - 1].data.stamp.Ticks;
            long deltaTicks = endTicks - startTicks;
            // A single sample or equal stamps give no interval to find.
            if (deltaTicks == 0)
            {
                return -1;
            }

            int index = (int)(ticks * positionData.Count / deltaTicks);
            // Within one second of the previous query (1e7 ticks, TimeSpan ticks being 100 ns),
            // the walk starts from the cached index instead of the proportional guess; a cached -1
            // is clamped to 0 below.
            if (Mathf.Abs((ticks - fi_lastTicks)) < 1.00001e7f)
            {
                index = fi_lastIndex;
            }
            // Recorded before searching, so a failed search also caches its tick value, with index
            // -1.
            fi_lastTicks = ticks;
            if (index >= positionData.Count)
            {
                index = positionData.Count - 1;
            }
            if (index < 0)
            {
                index = 0;
            }

            ticks += PlaybackController.playbackBegin.Ticks;
            if (positionData[index].data.stamp.Ticks > ticks)
            {
                for (; index > 0; index--)
                {
                    if (positionData[index].data.stamp.Ticks <= ticks && positionData[index + 1].data.stamp.Ticks > ticks)
                    {
                        fi_lastIndex = index;
                        return index;
                    }
                }
            }
            else
            {
                for (; index < positionData.Count - 2; index++)
                {
                    if (positionData[index].data.stamp.Ticks <= ticks && positionData[index + 1].data.stamp.Ticks > ticks)
                    {
                        fi_lastIndex = index;
                        return index;
                    }
                }
            }
            fi_lastIndex = -1;
            return -1;
        }
    }
}
