/*
 * Keeps one persistent store of race data in two parallel sets: a live event and race fed by the
 * methods in the LiveData region, and a replay event and race fed by the methods whose names end
 * in Replay. Incoming messages find their race by race id and their horse by horse, jockey or
 * trainer id, and are ignored when nothing matches. The first instance to reach Start becomes the
 * static manager and registers with ConnectionManager, whose dataManager HRHorse.AddPositionData
 * reads for the replay start stamp. FixedUpdate asks the connection for an event until one
 * arrives, and ClearData returns to the Welcome2 scene and resets the live side so asking begins
 * again.
 */
using TALVAVEX.Connection;
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TALVAVEX.Default
{
    public class DataManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Start to the first instance that reaches it; any later instance destroys itself.
        /// </summary>
        public static DataManager manager;
        public static HorseRaceConnection connection;
        /// <summary>
        /// Live race last named by a RaceState in SetRace; AddFrame and AddInterTime only accept
        /// data for this race.
        /// </summary>
        public HRRace currentRace;
        public HREvent replayEvent;
        /// <summary>
        /// Replay race that frames and intermediate times go to; both SetRaceReplay overloads
        /// reassign it.
        /// </summary>
        public HRRace replayRace;

        /// <summary>
        /// encapsulated "current" event, can be used independent of replay
        /// </summary>
        public HREvent currentEvent;
        /// <summary>
        /// True while an event request is outstanding; FixedUpdate sends a new request only when it
        /// is false.
        /// </summary>
        public bool requested;
        /// <summary>
        /// Starts far in the past so the 10-second check in FixedUpdate passes at once; ClearData
        /// restores the same value.
        /// </summary>
        public System.DateTime requestTimer = new System.DateTime(1986, 1, 1);
        #region FileReplayFUNCTIONS
        /// <summary>
        /// Adds the segment to the live race with the same id unless that race already holds a
        /// segment of that name; the return on a duplicate ends the whole call, not only the inner
        /// loop. Nothing happens while no live event exists.
        /// </summary>
        public void AddSegment(Segment segment)
        {
            if (currentEvent != null)
            {
                foreach (var race in currentEvent.races)
                {
                    if (segment.raceID == race.info.id)
                    {
                        foreach (var seg in race.segments)
                        {
                            if (seg.segmentName == segment.segmentName)
                                return;
                        }
                        race.segments.Add(segment);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike AddSegment, appends without a name check, so a repeated segment is stored twice.
        /// </summary>
        public void AddSegmentReplay(Segment segment)
        {
            if (replayEvent != null)
            {
                foreach (var race in replayEvent.races)
                {
                    if (segment.raceID == race.info.id)
                    {
                        race.segments.Add(segment);
                    }
                }
            }
        }
        public void AddRailReplay(RailNode railing)
        {
            if (replayEvent != null)
            {
                // Railing always goes to the first race, so the replay event needs at least one
                // race before this is called.
                replayEvent.races[0].railing.Add(railing);
            }
        }
        public void SetVenueReplay(VenueInfo venueInfo)
        {
            if (replayEvent != null)
            {
                replayEvent.venue = venueInfo;
            }
        }
        public void SetEventReplay(EventInfo eventInfo)
        {
            if (replayEvent != null)
            {
                // An event with another id is ignored rather than replacing the stored one; only a
                // null replay event leads to a new HREvent.
                if (replayEvent.info.id == eventInfo.id)
                {
                    replayEvent.info = eventInfo;
                }
            }
            else
            {
                replayEvent = new HREvent(eventInfo);
            }
        }
        public void SetRaceReplay(RaceInfo raceInfo)
        {
            // Needs an existing replay event; whatever is last in races after AddRace becomes the
            // race later frames target.
            replayEvent.AddRace(raceInfo);
            replayRace = replayEvent.races[replayEvent.races.Count - 1];
        }
        public void SetHorseReplay(HorseInfo horseInfo)
        {
            // Horses whose state contains NR or DNS get no entry in the replay; every other horse
            // is offered to every race, leaving AddHorse to handle each.
            if (!horseInfo.state.Contains("NR") && !horseInfo.state.Contains("DNS"))
            {
                foreach (var race in replayEvent.races)
                {
                    race.AddHorse(horseInfo);
                }
            }
        }
        public void SetRaceReplay(RaceState raceState)
        {
            if (replayEvent != null)
            {
                foreach (var race in replayEvent.races)
                {
                    if (raceState.id == race.info.id)
                    {
                        replayRace = race;
                        // While the race is still SCHEDULED, a new state more than 5 seconds newer
                        // than the oldest stored one removes that oldest entry, one per call; e.g.
                        // stored stamps 0 s and 3 s with 7 s arriving remove only the 0 s state.
                        if (replayRace.states != null && replayRace.states.Count > 0 && replayRace.raceState == HRRace.State.SCHEDULED && raceState.stamp - replayRace.states[0].stamp > new System.TimeSpan(0, 0, 5))
                        {
                            replayRace.states.RemoveAt(0);
                        }
                        // internStart takes local wall-clock time, not the message stamp, on the
                        // first exact "R" after a non-RUNNING state.
                        if (replayRace.raceState != HRRace.State.RUNNING && raceState.state == "R")
                        {
                            replayRace.internStart = System.DateTime.Now;
                        }
                        // An A state followed by an R state marks the race start; this must read
                        // the last stored state before the Add below. HRHorse.AddPositionData
                        // compares every replay frame with the startStamp set here.
                        if (replayRace.states.Count > 0 && replayRace.states[replayRace.states.Count - 1].state.Contains("A") && raceState.state.Contains("R"))
                        {
                            replayRace.startStamp = raceState.stamp;
                        }
                        replayRace.states.Add(raceState);
                        // Casts the first character's code to the enum, so the member whose value
                        // equals that code is chosen; an empty state string throws here.
                        replayRace.raceState = (HRRace.State)raceState.state[0];
                    }
                }
            }
        }
        /// <summary>
        /// Frames for any race other than replayRace are dropped; the first horse with the matching
        /// id takes the frame through AddPositionData, which also marks the start samples.
        /// </summary>
        public void AddFrameReplay(LiveData liveData)
        {
            if (replayRace != null)
            {
                if (replayRace.info.id == liveData.raceID)
                {
                    foreach (var horse in replayRace.horses)
                    {
                        if (horse.info.id == liveData.id)
                        {
                            PosData pd = new PosData();
                            pd.data = liveData;
                            pd.sincestart = replayRace.sinceStart;
                            horse.AddPositionData(pd);
                            break;
                        }
                    }
                }
            }
        }
        public void AddInterTimeReplay(IntermediateTime liveTime)
        {
            if (replayRace != null)
            {
                if (replayRace.info.id == liveTime.raceID)
                {
                    foreach (var horse in replayRace.horses)
                    {
                        if (horse.info.id == liveTime.id)
                        {
                            horse.interTimes.Add(liveTime);
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        #region LiveData
        public void SetVenue(VenueInfo venueInfo)
        {
            if (currentEvent != null)
            {
                currentEvent.venue = venueInfo;
            }
        }
        public void SetEvent(EventInfo eventInfo)
        {
            if (currentEvent != null)
            {
                if (currentEvent.info.id == eventInfo.id)
                {
                    currentEvent.info = eventInfo;
                }
            }
            else
            {
                currentEvent = new HREvent(eventInfo);
            }
        }
        public void SetRace(RaceInfo raceInfo)
        {
            // Requires SetEvent to have created currentEvent first, as it is not checked here.
            currentEvent.AddRace(raceInfo);
        }
        /// <summary>
        /// Unlike SetHorseReplay, no NR or DNS filtering happens here, and currentEvent must exist.
        /// </summary>
        public void SetHorse(HorseInfo horseInfo)
        {
            foreach (var race in currentEvent.races)
            {
                race.AddHorse(horseInfo);
            }
        }
        /// <summary>
        /// Every horse in every race whose jockeyID matches receives the same JockeyInfo, so one
        /// message can update several races.
        /// </summary>
        public void AddJockey(JockeyInfo J)
        {
            foreach (var race in currentEvent.races)
            {
                foreach (var horse in race.horses)
                {
                    if (horse.info.jockeyID == J.id)
                    {
                        horse.jockey = J;
                    }
                }
            }
        }
        public void AddTrainer(TrainerInfo T)
        {
            foreach (var race in currentEvent.races)
            {
                foreach (var horse in race.horses)
                {
                    if (horse.info.trainerID == T.id)
                    {
                        horse.trainer = T;
                    }
                }
            }
        }
        /// <summary>
        /// Replay counterparts of AddJockey and AddTrainer; they need replayEvent to be set.
        /// </summary>
        public void AddJockeyReplay(JockeyInfo J)
        {
            foreach (var race in replayEvent.races)
            {
                foreach (var horse in race.horses)
                {
                    if (horse.info.jockeyID == J.id)
                    {
                        horse.jockey = J;
                    }
                }
            }
        }
        public void AddTrainerReplay(TrainerInfo T)
        {
            foreach (var race in replayEvent.races)
            {
                foreach (var horse in race.horses)
                {
                    if (horse.info.trainerID == T.id)
                    {
                        horse.trainer = T;
                    }
                }
            }
        }
        /// <summary>
        /// Matches on horse id across all replay races, so a horse listed in several races gets the
        /// distance in each.
        /// </summary>
        public void AddDistanceReplay(DistanceInfo D)
        {
            foreach (var race in replayEvent.races)
            {
                foreach (var horse in race.horses)
                {
                    if (horse.info.id == D.horseID)
                    {
                        horse.distanceTraveled = D.distance;
                    }
                }
            }
        }
        public void AddInformationReplay(TrackCondition D)
        {
            foreach (var race in replayEvent.races)
            {
                if (race.info.id == D.raceID)
                {
                    race.weather = D.weather;
                    race.condition = D.trackCondition;
                    race.rail = D.railPosition;
                }
            }
        }
        public void AddFinishListReplay(FinalTime F)
        {
            // Errors are logged and swallowed, so horses updated before a failure keep their new
            // finalTime while later ones keep the one-hour default.
            try
            {
                foreach (var race in replayEvent.races)
                {
                    if (race.info.id == F.raceID)
                    {
                        foreach (var T in F.finishTimes)
                        {
                            foreach (var horse in race.horses)
                            {
                                if (horse.id == T.horseID)
                                {
                                    horse.finalTime = T.finishTime;
                                }
                            }
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError(e);
            }
        }
        /// <summary>
        /// Same shape as AddFinishListReplay, setting finalRank; horses missing from the list keep
        /// -1.
        /// </summary>
        public void AddRankingListReplay(FinalRanking F)
        {
            try
            {
                foreach (var race in replayEvent.races)
                {
                    if (race.info.id == F.raceID)
                    {
                        foreach (var R in F.finishRanks)
                        {
                            foreach (var horse in race.horses)
                            {
                                if (horse.id == R.horseID)
                                {
                                    horse.finalRank = R.rank;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Live counterpart of SetRaceReplay(RaceState), without pruning old states and without
        /// setting startStamp.
        /// </summary>
        public void SetRace(RaceState raceState)
        {
            if (currentEvent != null)
            {
                foreach (var race in currentEvent.races)
                {
                    if (raceState.id == race.info.id)
                    {
                        currentRace = race;
                        if (currentRace.raceState != HRRace.State.RUNNING && raceState.state == "R")
                        {
                            currentRace.internStart = System.DateTime.Now;
                        }
                        currentRace.states.Add(raceState);
                        currentRace.raceState = (HRRace.State)raceState.state[0];
                    }
                }
            }
        }
        /// <summary>
        /// Live frames bypass AddPositionData, so no start samples are marked for live races.
        /// </summary>
        public void AddFrame(LiveData liveData)
        {
            if (currentRace != null)
            {
                if (currentRace.info.id == liveData.raceID)
                {
                    foreach (var horse in currentRace.horses)
                    {
                        if (horse.info.id == liveData.id)
                        {

                            PosData pd = new PosData();
                            pd.data = liveData;
                            pd.sincestart = currentRace.sinceStart;
                            // The lock matches the one in HRHorse.GetPositionLive(int), so
                            // averaging readers never see the list mid-update; the horse's state
                            // follows each frame.
                            lock (horse.locking)
                            {
                                horse.info.state = pd.data.state;
                                horse.positionData.Add(pd);
                            }
                            break;
                        }
                    }
                }
            }
        }
        public void AddInterTime(IntermediateTime liveTime)
        {
            if (currentRace != null)
            {
                if (currentRace.info.id == liveTime.raceID)
                {
                    foreach (var horse in currentRace.horses)
                    {
                        if (horse.info.id == liveTime.id)
                        {
                            horse.interTimes.Add(liveTime);
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Keeps this object across scene loads, which ClearData depends on when it loads Welcome2.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
        private void Start()
        {
            // Any later instance destroys itself, leaving the first as manager and as
            // ConnectionManager.dataManager.
            if (manager != null)
            {
                Destroy(gameObject);
            }
            else
            {
                manager = this;
                ConnectionManager.dataManager = this;
            }
        }
        /// <summary>
        /// Only the live side is reset; replay data stays. Clearing requested and the timer lets
        /// FixedUpdate ask for an event again on its next step.
        /// </summary>
        public void ClearData()
        {
            if (SceneManager.GetActiveScene().name != "Welcome2")
            {
                SceneManager.LoadScene("Welcome2");
            }
            requested = false;
            requestTimer = new System.DateTime(1986, 1, 01);
            currentEvent = null;
            currentRace = null;
        }
        private void FixedUpdate()
        {
            // Retry rule: once 10 seconds pass after the last request without an event, requested
            // is cleared; e.g. a request at time T with no reply is resent on the first
            // FixedUpdate after T plus 10 s.
            if ((requestTimer.AddSeconds(10) < System.DateTime.Now) && currentEvent == null)
            {
                requested = false;
            }
            // Needs a HorseRaceConnection on the same GameObject. requested is set before sending,
            // so a send that throws is swallowed and simply retried after the 10-second window.
            if (GetComponent<HorseRaceConnection>().connected && !requested)
            {
                requestTimer = System.DateTime.Now;
                requested = true;

                try
                {
                    GetComponent<HorseRaceConnection>().SendRequest(Playback.HRParser.RequestEvent());
                }
                catch { }
            }
        }

    }
}
