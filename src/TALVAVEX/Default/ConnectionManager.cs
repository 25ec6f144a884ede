/*
 * Receives horse race messages as text or bytes, parses each into a typed record and hands it to
 * the matching DataManager call. Live feed data and replay files have separate entry points. For
 * replays, LoadFile starts reading a file from the Replays folder under the app's persistent data
 * path and raises waitingForFile. Update then polls every frame until the file reports done, picks
 * a venue scene by searching the file's second line for a venue name, drops the file and loads
 * that scene. ResetConnection works through the static dataManager, while the Send methods write
 * to the instance field HRData, so each path needs its own reference assigned.
 */
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

namespace TALVAVEX.Default{
    public class ConnectionManager: MonoBehaviour{
        /// <summary>
        /// Used only by the ResetConnection overload that takes providers, and only when it is not
        /// null.
        /// </summary>
        public static TALVAVEX.Connection.HorseRaceConnection horseRaceConnection;
        /// <summary>
        /// Set in Start, so it stays null until a ConnectionManager has started; a later one
        /// replaces it.
        /// </summary>
        public static ConnectionManager INSTANCE;
        /// <summary>
        /// Static store cleared by both ResetConnection overloads; the Send methods write to HRData
        /// instead.
        /// </summary>
        public static DataManager dataManager;
        public DataManager HRData;

        /// <summary>
        /// Set by the local replay list before it calls LoadFile; nothing in this class reads it.
        /// </summary>
        public bool replay;
        /// <summary>
        /// Raised by LoadFile and cleared by Update once the file is done and a scene has been
        /// chosen.
        /// </summary>
        public bool waitingForFile;
        /// <summary>
        /// Local time of the last non-heartbeat message passed to SendLiveData; the binary path
        /// does not update it.
        /// </summary>
        public DateTime lastLivePackage;

        public FileContainer file;

        public static void ResetConnection() {
            dataManager.ClearData();
        }

        /// <summary>
        /// Clears stored data first, then forwards the provider list to the connection if one
        /// exists; with no connection, only the clear happens.
        /// </summary>
        public static void ResetConnection(string[] providers) {
            dataManager.ClearData();

            if(horseRaceConnection != null)
                horseRaceConnection.SetConnectionSet(providers);
        }

        void Start() {
            INSTANCE = this;
        }

        /// <summary>
        /// A new FileContainer is built only when there is none or the requested name differs;
        /// asking again for the same name keeps the existing container and its reading progress.
        /// Update sets file back to null after dispatching, so that reuse only happens when
        /// LoadFile is repeated before the earlier file finished. Both creating branches clear
        /// replayEvent, which drops the previous replay's event before new data arrives.
        /// </summary>
        public void LoadFile(string filename) {
            if(file != null && file.filename != filename) {
                DataManager.manager.replayEvent = null;
                file = new FileContainer(Application.persistentDataPath + "/Replays/", filename, this);
            } else if(file == null) {
                DataManager.manager.replayEvent = null;
                file = new FileContainer(Application.persistentDataPath + "/Replays/", filename, this);
            }
            // Raised on every call, including reuse, so Update checks the container again.
            waitingForFile = true;
        }

        /// <summary>
        /// Replay path: every parsed record type goes to the Replay variant of its DataManager
        /// call. The checks are separate ifs rather than else-if, so the result is tested against
        /// every type. A result matching none of them, or a null parse, is ignored.
        /// </summary>
        public void SendReplayData(string meta) {
            ParserData o = TALVAVEX.Playback.HRParser.ParseString(meta);
            if((o as TALVAVEX.Playback.EventInfo) != null) {
                HRData.SetEventReplay((TALVAVEX.Playback.EventInfo)o);
            }
            if((o as TALVAVEX.Playback.RaceInfo) != null) {
                HRData.SetRaceReplay((TALVAVEX.Playback.RaceInfo)o);
            }
            // RaceState shares the SetRaceReplay name with RaceInfo and is told apart by overload.
            if((o as TALVAVEX.Playback.RaceState) != null) {
                HRData.SetRaceReplay((TALVAVEX.Playback.RaceState)o);
            }
            if((o as TALVAVEX.Playback.HorseInfo) != null) {
                HRData.SetHorseReplay((TALVAVEX.Playback.HorseInfo)o);
            }
            if((o as TALVAVEX.Playback.LiveData) != null) {
                HRData.AddFrameReplay((TALVAVEX.Playback.LiveData)o);
            }
            if((o as TALVAVEX.Playback.VenueInfo) != null) {
                HRData.SetVenueReplay((TALVAVEX.Playback.VenueInfo)o);
            }
            if((o as TALVAVEX.Playback.IntermediateTime) != null) {
                HRData.AddInterTimeReplay((TALVAVEX.Playback.IntermediateTime)o);
            }
            if((o as TALVAVEX.Playback.JockeyInfo) != null) {
                HRData.AddJockeyReplay(o as TALVAVEX.Playback.JockeyInfo);
            }
            if((o as TALVAVEX.Playback.TrainerInfo) != null) {
                HRData.AddTrainerReplay(o as TALVAVEX.Playback.TrainerInfo);
            }
            if((o as TALVAVEX.Playback.DistanceInfo) != null) {
                HRData.AddDistanceReplay(o as TALVAVEX.Playback.DistanceInfo);
            }
            if((o as TALVAVEX.Playback.TrackCondition) != null) {
                HRData.AddInformationReplay(o as TALVAVEX.Playback.TrackCondition);
            }
            if((o as TALVAVEX.Playback.FinalTime) != null) {
                HRData.AddFinishListReplay(o as TALVAVEX.Playback.FinalTime);
            }
            if((o as TALVAVEX.Playback.FinalRanking) != null) {
                HRData.AddRankingListReplay(o as TALVAVEX.Playback.FinalRanking);
            }
            if((o as TALVAVEX.Playback.Segment) != null) {
                HRData.AddSegmentReplay(o as TALVAVEX.Playback.Segment);
            }
            if((o as TALVAVEX.Playback.RailNode) != null) {
                HRData.AddRailReplay(o as TALVAVEX.Playback.RailNode);
            }
        }

        /// <summary>
        /// Binary live path: only race state, intermediate times and position frames are routed.
        /// Any other parsed type is dropped, and lastLivePackage is left untouched.
        /// </summary>
        public void SendLiveDataBinary(byte[] meta){
            ParserData o = TALVAVEX.Playback.HRParser.ParseByteArray(meta);
            if((o as TALVAVEX.Playback.RaceState) != null) {
                HRData.SetRace((TALVAVEX.Playback.RaceState)o);
            }
            if((o as TALVAVEX.Playback.IntermediateTime) != null) {
                HRData.AddInterTime((TALVAVEX.Playback.IntermediateTime)o);
            }
            if((o as TALVAVEX.Playback.LiveData) != null) {
                HRData.AddFrame((TALVAVEX.Playback.LiveData)o);
            }
        }

        /// <summary>
        /// Text live path: routes fewer types than the replay path. Distance, track condition,
        /// final time, ranking and rail records are not handled here.
        /// </summary>
        public void SendLiveData(string meta) {
            ParserData o = TALVAVEX.Playback.HRParser.ParseString(meta);
            // A null parse result also passes this test, so a line that fails to parse still
            // refreshes the timestamp; only heartbeats leave it unchanged.
            if((o as TALVAVEX.Playback.HeartBeat) == null) {
                this.lastLivePackage = DateTime.Now;
            }
            if((o as TALVAVEX.Playback.EventInfo) != null) {
                HRData.SetEvent((TALVAVEX.Playback.EventInfo)o);
            }
            if((o as TALVAVEX.Playback.RaceInfo) != null) {
                HRData.SetRace((TALVAVEX.Playback.RaceInfo)o);
            }
            if((o as TALVAVEX.Playback.RaceState) != null) {
                HRData.SetRace((TALVAVEX.Playback.RaceState)o);
            }
            if((o as TALVAVEX.Playback.HorseInfo) != null) {
                HRData.SetHorse((TALVAVEX.Playback.HorseInfo)o);
            }
            if((o as TALVAVEX.Playback.LiveData) != null) {
                HRData.AddFrame((TALVAVEX.Playback.LiveData)o);
            }
            if((o as TALVAVEX.Playback.VenueInfo) != null) {
                HRData.SetVenue((TALVAVEX.Playback.VenueInfo)o);
            }
            if((o as TALVAVEX.Playback.IntermediateTime) != null) {
                HRData.AddInterTime((TALVAVEX.Playback.IntermediateTime)o);
            }
            if((o as TALVAVEX.Playback.JockeyInfo) != null) {
                HRData.AddJockey(o as TALVAVEX.Playback.JockeyInfo);
            }
            if((o as TALVAVEX.Playback.TrainerInfo) != null) {
                HRData.AddTrainer(o as TALVAVEX.Playback.TrainerInfo);
            }
            if((o as TALVAVEX.Playback.Segment) != null) {
                HRData.AddSegment(o as TALVAVEX.Playback.Segment);
            }
        }

        /// <summary>
        /// The waitingForFile test comes first, so file.done is only read while a load is pending.
        /// </summary>
        void Update() {
            if(waitingForFile && file.done) {
                // The venue is found by case-sensitive substring search in the file's second line
                // (index 1), and the first match in this order wins: a line containing both
                // "Wagga" and "Rosehill" loads Rosehill. "Randwick" and "Kensington" both lead to
                // the Randwick scene. Each branch empties the line list and drops the file before
                // LoadScene, then clears waitingForFile and returns, so no later check runs on the
                // null file.
                if(file.lines[1].Contains("Randwick") || file.lines[1].Contains("Kensington")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Randwick");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Canterbury")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Canterbury");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Warwick")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Warwick");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Newcastle")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Newcastle");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Gosford")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Gosford");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Rosehill")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Rosehill");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Hawkesbury")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Hawkesbury");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Wyong")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Wyong");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Kembla")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Kembla");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Goulburn")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Goulburn");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Scone")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Scone");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Ballina")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Ballina");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Coffs")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Coffs");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Grafton")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Grafton");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Macquarie")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Macquarie");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Taree")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Taree");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Muswell")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Muswell");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Tamworth")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Tamworth");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Albury")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Albury");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Wagga")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Wagga");
                    waitingForFile = false;
                    return;
                }
                if(file.lines[1].Contains("Nowra")) {
                    file.lines.Clear();
                    file = null;
                    SceneManager.LoadScene("Nowra");
                    waitingForFile = false;
                    return;
                }
                // No venue name matched, so the Sandbox scene is loaded with the same cleanup.
                file.lines.Clear();
                file = null;
                SceneManager.LoadScene("Sandbox");
                waitingForFile = false;
                return;
            }
        }
    }
}
