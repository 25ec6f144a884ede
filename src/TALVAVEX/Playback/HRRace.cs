/*
 * Holds one race's metadata, entrants, state history, rail and segments, and turns the entrant
 * list into ordered arrays for display at different moments of a race. Construction asks the data
 * manager's connection, when one exists, for the race's horses, jockeys and trainers. AddHorse
 * later admits only horses whose id appears in the race info's horseIDs. Each sorting method
 * filters the shared horses list by status strings and HRHorse states, orders the survivors by
 * rank, time or draw number, and often appends excluded or lagging horses in draw order.
 * HorseSortByOfficialFinishTime with fix set pads horses' intermediate-time lists in place, so
 * later calls see the padded lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace TALVAVEX.Playback {
    public class HRRace
    {

        public IntermediateTime first600;

        public IntermediateTime firstFinish;

        public RaceInfo info;

        public List<HRHorse> horses;

        public State raceState;

        public int raceIndex;

        /// <summary>
        /// Set at construction; sinceStart measures wall-clock time from this moment, not from any
        /// feed timestamp.
        /// </summary>
        public DateTime internStart;

        public string weather;
        public string condition;
        public string rail;

        public List<RaceState> states;
        public List<RailNode> railing;
        public List<Segment> segments;

        public HRRace(RaceInfo raceInfo)
        {
            states = new List<RaceState>();
            segments = new List<Segment>();
            railing = new List<RailNode>();
            internStart = DateTime.Now;

            info = raceInfo;

            horses = new List<HRHorse>();

            // With no connection no requests go out, and horses stays empty until AddHorse is
            // called.
            if (TALVAVEX.Default.DataManager.connection != null) {
                TALVAVEX.Default.DataManager.connection.SendRequest(HRParser.RequestAllHorses(raceInfo.id));
                TALVAVEX.Default.DataManager.connection.SendRequest(HRParser.RequestAllJockeys(raceInfo.id));
                TALVAVEX.Default.DataManager.connection.SendRequest(HRParser.RequestAllTrainers(raceInfo.id));
            }
        }

        public TimeSpan sinceStart {
            get{
                return DateTime.Now - internStart;
            }
        }

        public DateTime startStamp = DateTime.Now.AddDays(1);

        /// <summary>
        /// True when no horse is in the DNT state, which includes the case of an empty horses list.
        /// </summary>
        public bool didTrack {
            get{
                foreach (HRHorse horse in horses) {
                    if (horse.state == HRHorse.HorseState.DNT) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Keeps horses with at least one position sample where neither the first nor the last
        /// sample's state, nor the info state, contains the letter D. Contains matches substrings,
        /// so any status with a D in it removes the horse. Survivors are ordered by the rank in
        /// their latest sample, and ties keep list order because OrderBy is stable.
        /// </summary>
        public HRHorse[] HorsesSortByRankRunning()
        {
            List<HRHorse> run = new List<HRHorse>();
            foreach (var item in horses) {
                if (item.positionData.Count > 0 && !item.positionData[item.positionData.Count - 1].data.state.Contains("D") && !item.positionData[0].data.state.Contains("D") && !item.info.state.Contains("D")) {
                        run.Add(item);
                }
            }

           List<HRHorse> nextSort = run.OrderBy(o => o.positionData[o.positionData.Count - 1].data.rank).ToList<HRHorse>();
            return nextSort.ToArray();
        }
        
        /// <summary>
        /// Uses the same filter as HorsesSortByRankRunning, but orders by each horse's last
        /// recorded intermediate time, whichever split that last entry belongs to.
        /// </summary>
        public HRHorse[] HorsesSortByRank()
        {
            List<HRHorse> run = new List<HRHorse>();
            foreach (var item in horses) {
                if (item.positionData.Count > 0 && !item.positionData[item.positionData.Count - 1].data.state.Contains("D") && !item.positionData[0].data.state.Contains("D") && !item.info.state.Contains("D")) {
                        run.Add(item);
                }
            }

            List<HRHorse> nextSort = run.OrderBy(o => o.interTimes[o.interTimes.Count - 1].intermediateTime).ToList<HRHorse>();
            return nextSort.ToArray();
        }

        /// <summary>
        /// ticks is read as TimeSpan ticks of 100 ns, so one second is 10,000,000. Horses whose
        /// info state contains DNS are left out, horses in the ACK state count as running and the
        /// rest as not running. The not-running list is sorted by draw number and handed back
        /// through dismissed, and it also forms the tail of the returned array.
        /// </summary>
        public HRHorse[] HorseSortByRankAtTime(float ticks, ref List<HRHorse> dismissed) {
            List<HRHorse> running = new List<HRHorse>();

            List<HRHorse> notRunning = new List<HRHorse>();

            try {
                foreach (HRHorse horse in horses) {
                    if (horse.info.state.Contains("DNS")) continue;
                    if (horse.state != HRHorse.HorseState.ACK) notRunning.Add(horse); else running.Add(horse);
                }

                if (didTrack) {
                    notRunning = notRunning.OrderBy(o => o.info.drawNumber).ToList<HRHorse>();
                    dismissed = notRunning;

                    // Each runner's rank comes from the data HRHorse.GetData returns for the given
                    // time.
                    List<HRHorse> nextTime = running.OrderBy(o => o.GetData(new TimeSpan((long)ticks)).data.rank).ToList<HRHorse>();
                    nextTime.AddRange(notRunning);

                    return nextTime.ToArray();
                } else {
                    List<HRHorse> runSort = running.OrderBy(o => o.info.drawNumber).ToList<HRHorse>(); // Sort as if started
                    notRunning = notRunning.OrderBy(o => o.info.drawNumber).ToList<HRHorse>();
                    dismissed = notRunning;
                    runSort.AddRange(notRunning); // Append

                    return runSort.ToArray();
                }
            } catch {
                return horses.OrderBy(o => o.info.drawNumber).ToArray();
            }
        }

        public HRHorse[] HorsesSortByRankIntermediate()
        {
            // Starts at 0, so it ends as the highest segment number in any horse's latest
            // intermediate time, or 0 if none is higher.
            int maxSegment = 0;

            List<HRHorse> intermediate = new List<HRHorse>();
            List<HRHorse> others = new List<HRHorse>();
            foreach (HRHorse horse in horses)
            {
                if (horse.interTimes.Count > 0 && horse.interTimes[horse.interTimes.Count - 1].segment > maxSegment)
                {
                    maxSegment = horse.interTimes[horse.interTimes.Count - 1].segment;
                }
            }

            foreach (HRHorse horse in horses)
            {
                // A horse needs position data, no NR or D in its info state and no D in its first
                // or last sample state.
                if (horse.positionData.Count > 0 &&
                    !horse.info.state.Contains("NR") &&
                    !horse.info.state.Contains("D") && !horse.info.state.Contains("D") && !horse.positionData[horse.positionData.Count - 1].data.state.Contains("D") && !horse.positionData[0].data.state.Contains("D"))
                {
                    if (horse.interTimes.Count > 0)
                    {
                        // Only horses whose latest split is at the furthest segment reached are
                        // ranked by time. For example, if leaders have passed segment 3 and a
                        // horse's last split is segment 2, that horse joins the draw-ordered tail.
                        if (horse.interTimes[horse.interTimes.Count - 1].segment == maxSegment)
                        {
                            intermediate.Add(horse);
                        }
                        else
                        {
                            others.Add(horse);
                        }
                    }
                    else
                    {
                        others.Add(horse);
                    }
                }
            }

            List<HRHorse> newList = intermediate.OrderBy(o => o.interTimes[o.interTimes.Count - 1].intermediateTime).ToList<HRHorse>();
            newList.AddRange(others.OrderBy(o => o.info.drawNumber));
            return newList.ToArray();
        }

        /// <summary>
        /// Replay start list: requires position data with no D in the first or last sample state
        /// and no D or NR in the info state.
        /// </summary>
        public HRHorse[] StartingHorsesReplay()
        {
            List<HRHorse> current = new List<HRHorse>();
            foreach (HRHorse horse in horses)
            {
                if (horse.positionData.Count > 0 && !horse.positionData[horse.positionData.Count - 1].data.state.Contains("D") && !horse.info.state.Contains("D") && !horse.info.state.Contains("NR") && !horse.positionData[0].data.state.Contains("D"))
                {
                    current.Add(horse);
                }
            }

            return current.OrderBy(o => o.info.drawNumber).ToArray();
        }
        /// <summary>
        /// Live start list needs no position data; it drops only horses whose info state contains
        /// NR or DNS.
        /// </summary>
        public HRHorse[] StartingHorsesLive()
        {
            List<HRHorse> current = new List<HRHorse>();
            foreach (HRHorse horse in horses)
            {
                if (!horse.info.state.Contains("NR") && !horse.info.state.Contains("DNS"))
                {
                    current.Add(horse);
                }
            }

            return current.OrderBy(o => o.info.drawNumber).ToArray();
        }

        /// <summary>
        /// posIndex becomes the highest intermediate index any horse has reached at the given time,
        /// or -1 if none has. Horses are then split into RAN for ACK horses at that index, DNF for
        /// ACK horses behind it, and DONE for horses not in the ACK state or with too few
        /// intermediate times.
        /// </summary>
        public HRHorse[] HorseSortByRankAtIntermediateTime(float ticks)
        {
            int posIndex = -1;

            for (int i = 0; i < horses.Count; i++)
            {
                int pos = horses[i].GetInterIndex(new TimeSpan((long)(ticks)));
                if (pos > posIndex) posIndex = pos;
            }

            List<HRHorse> DONE = new List<HRHorse>();
            List<HRHorse> RAN = new List<HRHorse>();
            List<HRHorse> DNF = new List<HRHorse>();

            foreach (HRHorse horse in horses)
            {

                if (horse.interTimes.Count > posIndex && horse.interTimes.Count > 0)
                {
                    // A horse in the DNS state that passes the count check goes into none of the
                    // lists, so it is missing from the result.
                    if (horse.state != HRHorse.HorseState.DNS)
                    {
                        // Example: with posIndex 2, an ACK horse whose own index at this time is 1
                        // goes to DNF and is listed after the RAN group in draw order.
                        if (horse.GetInterIndex(new TimeSpan((long)(ticks))) < posIndex)
                        {
                            if (horse.state == HRHorse.HorseState.ACK)
                            {
                                DNF.Add(horse);
                            }
                            else
                            {
                                DONE.Add(horse);
                            }
                        }
                        else
                        {
                            if (horse.state == HRHorse.HorseState.ACK)
                            {
                                RAN.Add(horse);
                            }
                            else
                            {
                                DONE.Add(horse);
                            }
                        }
                    }
                }
                else
                {
                    DONE.Add(horse);
                }
            }

            // Ranking by time happens only when some index was reached and every horse tracked;
            // RAN horses have more than posIndex entries, so interTimes[posIndex] exists.
            if (posIndex != -1 && didTrack)
            {
                List<HRHorse> toReturn = RAN.OrderBy(o => o.interTimes[posIndex].intermediateTime).ToList<HRHorse>();
                toReturn.AddRange(DNF.OrderBy(o => o.info.drawNumber));
                toReturn.AddRange(DONE.OrderBy(o => o.info.drawNumber));
                return toReturn.ToArray();
            }
            else
            {
                // RAN and DNF are merged and re-sorted together by draw number, so the DNF
                // grouping is lost in this branch.
                RAN.AddRange(DNF.OrderBy(o => o.info.drawNumber));
                RAN = RAN.OrderBy(o => o.info.drawNumber).ToList<HRHorse>();
                DONE =DONE.OrderBy(o => o.info.drawNumber).ToList<HRHorse>();
                RAN.AddRange(DONE);
                return RAN.ToArray();
            }
        }

        /// <summary>
        /// posIndex here is the largest count of intermediate times, not an index. The filter keeps
        /// only horses with as many entries as the furthest horse, with position data and with no D
        /// or NR status.
        /// </summary>
        public HRHorse[] HorseSortByRankAtFinalIntermediateTime()
        {
            int posIndex = -1;

            for (int i = 0; i < horses.Count; i++)
            {
                int pos = horses[i].interTimes.Count;
                if (pos > posIndex) posIndex = pos;
            }

            List<HRHorse> RAN = new List<HRHorse>();
            List<HRHorse> DNF = new List<HRHorse>();

            foreach (HRHorse horse in horses)
            {

                if (horse.interTimes.Count >= posIndex && horse.interTimes.Count > 0 && horse.positionData.Count > 0 && !horse.positionData[horse.positionData.Count - 1].data.state.Contains("D") && !horse.positionData[0].data.state.Contains("D") && !horse.info.state.Contains("NR") && !horse.info.state.Contains("D"))
                {
                    if (horse.interTimes.Count < posIndex)
                    {

                            DNF.Add(horse);

                    }
                    else
                    {

                            RAN.Add(horse);

                    }
                }
            }

            // posIndex stays -1 only when horses is empty.
            if (posIndex != -1)
            {
                // Every kept horse has exactly posIndex entries, so posIndex - 1 is each one's
                // last entry.
                List<HRHorse> toReturn = RAN.OrderBy(o => o.interTimes[posIndex - 1].intermediateTime).ToList<HRHorse>();
                return toReturn.ToArray();
            }
            else
            {
                return RAN.OrderBy(o => o.info.drawNumber).ToArray();
            }
        }

        /// <summary>
        /// Each value is the character code of its letter, so a status letter cast to State selects
        /// the member.
        /// </summary>
        public enum State {
            SCHEDULED = 'S',
            RUNNING = 'R',
            FINISHED = 'F',
            ARMED = 'A'
        }


        /// <summary>
        /// template is the first horse with the most intermediate times, and maxIndex is that
        /// count. The result ranks complete, unfinished-status-free horses by finalRank or
        /// finalTime, then appends DNF and DNT horses. Horses short of maxIndex entries or with DNS
        /// in their info state are left out.
        /// </summary>
        public HRHorse[] HorseSortByOfficialFinishTime(bool fix) {
            HRHorse template = null;
            bool didAnyDNT = false;

            int maxIndex = -1; // Length -1
            for (int i = 0; i < horses.Count; i++)
            {
                if (horses[i].state == HRHorse.HorseState.DNT) didAnyDNT = true;
                int pos = horses[i].interTimes.Count;
                if (pos > maxIndex) {
                    template = horses[i];
                    maxIndex = pos;
                }
            }

            if (fix)
            {
                for (int j = 0; j < maxIndex; j++)
                {
                    string s = template.interTimes[j].segmentName;
                    int segNum = template.interTimes[j].segment;
                    foreach (HRHorse horse in horses)
                    {
                        // Each insertion raises the horse's count, so once it reaches maxIndex the
                        // horse is no longer patched. Example: template segments A,B,C,D and a
                        // horse with A,C: j=1 inserts B giving A,B,C, and j=3 appends D.
                        if (horse.interTimes.Count < maxIndex)
                        {
                            bool founds = false;
                            foreach (IntermediateTime segment in horse.interTimes)
                            {
                                if (segment.segmentName == s)
                                {
                                    founds = true;
                                    break;
                                }
                            }
                            if (!founds)
                            {
                                Debug.Log("Meta fixing " + horse.info.name + " on " + s);
                                IntermediateTime placeholder = new IntermediateTime();
                                placeholder.isValid = false;
                                placeholder.segmentName = s;
                                placeholder.segment = segNum;
                                // Inserting at j keeps the placeholder at the template's position;
                                // matching is by segmentName, not by segment number.
                                horse.interTimes.Insert(j, placeholder);
                            }
                        }
                    }
                }

                // Each invalid entry takes the stamp of the next valid entry after it minus 10
                // seconds; if no valid entry follows, its stamp is left unchanged.
                foreach (HRHorse horse in horses)
                {
                    for (int j = 0; j < horse.interTimes.Count; j++)
                    {
                        if (!horse.interTimes[j].isValid)
                        {
                            for (int z = j; z < horse.interTimes.Count; z++)
                            {
                                if (horse.interTimes[z].isValid)
                                {
                                    horse.interTimes[j].stamp = horse.interTimes[z].stamp.AddSeconds(-10);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            List<HRHorse> toSort = new List<HRHorse>();
            List<HRHorse> DNFS = new List<HRHorse>();

            Debug.LogError("OfficialFinishTime: Target Index is " + maxIndex);

            foreach (HRHorse horse in horses)
            {
                // With fix off, a horse with fewer entries than the template is excluded here
                // rather than placed among the DNFs.
                if (horse.interTimes.Count >= maxIndex && horse.interTimes.Count > 0)
                {
                    if (!horse.info.state.Contains("DNS")) {
                        if (horse.interTimes.Count < maxIndex || horse.state == HRHorse.HorseState.DNF || horse.state == HRHorse.HorseState.DNT)
                        {
                            Debug.Log("Appending " + horse.info.name + "; InterTimesCount is " + horse.interTimes.Count + " should be " + maxIndex);
                            DNFS.Add(horse);
                        }
                        else
                        {
                            Debug.LogError("OfficialFinishTime: Adding " + horse.info.name);
                            toSort.Add(horse);
                        }
                    }
                }
                else
                {
                    Debug.LogError("Excluding " + horse.info.name + "; InterTimesCount is " + horse.interTimes.Count + " should be " + maxIndex);
                }
            }

            // maxIndex stays -1 only when there are no horses.
            if (maxIndex != -1)
            {
                List<HRHorse> ordered;


                // -1, HRHorse's default, is the unset finalRank marker. Only the first entry is
                // checked, so one set rank switches the whole list to ordering by finalRank.
                if (toSort.Count > 0 && toSort[0].finalRank != -1)
                {
                    Debug.LogError("OfficialFinishTime: Final Rank of toSort[0] != -1");
                    ordered = toSort.OrderBy(o => o.finalRank).ToList<HRHorse>();
                }
                else
                {
                    Debug.LogError("RACE SORT: finalRank was NOT set");
                    ordered = toSort.OrderBy(o => o.finalTime).ToList<HRHorse>();

                    // When two adjacent horses share a finalTime, the one with the higher rank
                    // number in its last intermediate time moves one place back. Example: A and B
                    // tied with last ranks 3 and 2 become B, A.
                    for (int i = 0; i < ordered.Count - 1; i++)
                    {
                        if (ordered[i].finalTime == ordered[i + 1].finalTime)
                        {
                            if (ordered[i].interTimes[ordered[i].interTimes.Count - 1].rank > ordered[i + 1].interTimes[ordered[i + 1].interTimes.Count - 1].rank)
                            {
                                HRHorse swap = ordered[i];
                                ordered.RemoveAt(i);
                                ordered.Insert(i + 1, swap);
                            }
                        }
                    }
                }

                // DNF and DNT horses follow in their horses-list order, unsorted.
                ordered.AddRange(DNFS);
                return ordered.ToArray();
            }
            else
            {
                toSort.AddRange(DNFS);
                return toSort.OrderBy(o => o.info.drawNumber).ToArray();
            }
        }

        /// <summary>
        /// The starting index guess is elapsed divided by the whole span, which is 0 or 1 for any
        /// elapsed within the race. The scans then compare against PlaybackController.playbackBegin
        /// rather than the first state stamp. States sharing one stamp start the scan at 0; an
        /// empty list makes the indexing throw.
        /// </summary>
        public RaceState GetState(TimeSpan elapsed) {
            DateTime start = states[0].stamp;
            DateTime end = states[states.Count - 1].stamp;
            int index = end == start ? 0 : (int)(elapsed.Ticks / (end - start).Ticks);
            DateTime ticksPosition = states[index].stamp;
            bool positiveDelta = ticksPosition > start.Add(elapsed);
            if (positiveDelta)
            {
                for (int i = index; i > 0; i--) {
                    if (states[i].stamp - PlaybackController.playbackBegin  <= elapsed && states[i + 1].stamp - PlaybackController.playbackBegin > elapsed)
                    {
                        return states[i];
                    }
                }
            }
            else
            {
                for (int i = index; i < states.Count - 1; i++)
                {
                    if (states[i].stamp - PlaybackController.playbackBegin <= elapsed && states[i + 1].stamp - PlaybackController.playbackBegin > elapsed)
                    {
                        return states[i];
                    }
                }
            } 
            // Reached when no adjacent pair brackets elapsed relative to playbackBegin, for
            // example when elapsed lies past the last state; the downward scan also stops before
            // testing index 0.
            return states[states.Count - 1];
        }

        /// <summary>
        /// Ignores horses whose id is not in info.horseIDs. A known horse gets its info replaced in
        /// place, keeping its collected data, and only an unseen id adds a new HRHorse, so repeated
        /// messages never duplicate a horse.
        /// </summary>
        public void AddHorse(HorseInfo horseInfo) {
            bool f = false;
            foreach (string hor in info.horseIDs)
            {
                if (hor == horseInfo.id)
                {
                    f = true;
                }
            }
            if (!f) return;
            foreach (var item in horses)
            {
                if (item.info.id == horseInfo.id)
                {
                    item.info = horseInfo;
                    return;
                }
            }

            horses.Add(new HRHorse(horseInfo));
        }


    }
}
