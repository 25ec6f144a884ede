/*
 * Places the race's horses and segment markers in a venue-aligned scene and advances a playback
 * clock each frame. It also keeps a throttled ranking snapshot and drives the two cameras.
 * VenueConfig reads an offset, scale and Y rotation from an XML file, falling back to identity
 * values, and Start applies them to this controller's transform, which parents every spawned horse
 * and segment. Update runs a fixed order each frame: spawn missing horses, show segments near the
 * leaders, advance ticks, pose horses, refresh rankings, then react to race state and tracking
 * errors. Shared state lives in static fields, so the newest instance replaces any earlier one.
 */
using System;
using UnityEngine;
using TALVAVEX.CameraSystem;
using TALVAVEX.Default;
using UnityEngine.SceneManagement;

using System.Linq;
using System.IO;
using System.Xml;
using System.Threading;
using System.Collections.Generic;

namespace TALVAVEX.Playback {
    /// <summary>
    /// Holds the venue placement, which Start applies to the controller's transform.
    /// </summary>
    public class VenueConfig {
        /// <summary>
        /// Built on first use by defaultConfig and shared afterwards.
        /// </summary>
        static VenueConfig _defautConfig;
        public string venueName;
        public Vector3 offset {get; protected set;}
        public Vector3 scale {get; protected set;}
        public float rotation {get; protected set;}
        /// <summary>
        /// Identity placement with no offset, unit scale and zero rotation, used only through
        /// defaultConfig.
        /// </summary>
        VenueConfig() {
            this.offset = Vector3.zero;
            this.scale = new Vector3(1, 1, 1);
            this.rotation = 0;
        }

        protected System.Xml.XmlDocument xmlDocument;
        /// <summary>
        /// Expects a root element with "position" and "scale" children carrying x, y and z
        /// attributes, and a "rotation" child carrying y. Numbers parse with the invariant culture,
        /// so "1.5" works whatever the system locale.
        /// </summary>
        public VenueConfig(string path) {
            try {
                xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.Load(path);
                var position = xmlDocument.DocumentElement.SelectSingleNode("position");
                offset = new Vector3(System.Convert.ToSingle(position.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(position.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(position.Attributes["z"].Value, System.Globalization.CultureInfo.InvariantCulture));

                var scale = xmlDocument.DocumentElement.SelectSingleNode("scale");
                this.scale = new Vector3(System.Convert.ToSingle(scale.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(scale.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(scale.Attributes["z"].Value, System.Globalization.CultureInfo.InvariantCulture));

                var rotation = xmlDocument.DocumentElement.SelectSingleNode("rotation");
                this.rotation = System.Convert.ToSingle(rotation.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture);
                Debug.Log("VenueConfig: Successfully loaded config " + path + ".");
            } catch(Exception e) {
                Debug.LogError(e);
                offset = Vector3.zero;
                scale = new Vector3(1, 1, 1);
                rotation = 0;
                Debug.Log("VenueConfig: Error loading config " + path + ". Loaded default values");
            }
        }

        public static VenueConfig defaultConfig {
            get {
                if(_defautConfig == null) {
                    _defautConfig = new VenueConfig();
                }
                return _defautConfig;
            }
        }
    }

    public class PlaybackController : MonoBehaviour {
        /// <summary>
        /// Pose of one horse at one moment: position, heading, the horse's state string and speed,
        /// which GetPosition fills from SoG.
        /// </summary>
        public struct Orientation{
            public Vector3 position;
            public Vector3 forward;
            public string raceState;
            public float speed;
        }

        public static bool debugMode = false;
        public static bool RESET_TRACKING_ERROR = false;
        public static bool TRACKING_ERROR {get;protected set;}
        /// <summary>
        /// Look-back window used to derive a heading from two positions in GetPosition.
        /// </summary>
        public static TimeSpan DELTA_INTERVAL = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Minimum wall-clock gap between ranking recalculations in RankingFunction.
        /// </summary>
        public static TimeSpan CALCULATION_INTERVAL = new TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// In live mode, playback starts once a horse has more than this many samples.
        /// </summary>
        public static int BUFFER_SIZE = 1;
        
        /// <summary>
        /// Tick value at the end of the previous frame, so a jump at the start of the next frame
        /// can only come from an outside change to ticks.
        /// </summary>
        private static long tickBuffer = 0;
        private static long _ticks = 0;
        public CameraSystem.MovingCamera isoCamera;
        public CameraSystem.MovingCamera perCamera;

        /// <summary>
        /// Time scale saved when a freeze begins, restored when freezeCount reaches zero.
        /// </summary>
        private static float speedBuffer = 1;

        /// <summary>
        /// Replaced as a whole by RankingFunction, so readers always see fields from the same
        /// calculation.
        /// </summary>
        public static Stats currentStats;

        public static int MAX_SPEED = 4;
        public static int MIN_SPEED = 0;
        /// <summary>
        /// Degrees the movement-based heading may differ from the course-over-ground heading before
        /// the latter replaces it.
        /// </summary>
        public static int COG_TOLERANCE = 30;
        

        private static int _playbackSpeed = 1;
        public static bool replayMode = true;
        private static bool _startSynched = true;

        public static PlaybackController INSTANCE;

        [ReadOnly]
        public List<Horse> horses = new List<Horse>();
        [ReadOnly]
        public List<GameObject> segments = new List<GameObject>();
        static Thread calculationThread;
        
        public static VenueConfig venueConfig;

        public static bool hardUpdateFlag;

        /// <summary>
        /// The XML is copied from Resources into persistent storage only when no file exists there,
        /// so an edited copy is kept across runs. If neither exists, nothing is written and
        /// VenueConfig falls back to identity values.
        /// </summary>
        public static void LoadConfig(string file) {
            if(!Directory.Exists(Application.persistentDataPath + "/Config")) {
                Directory.CreateDirectory(Application.persistentDataPath + "/Config");
            }
            
            if(!File.Exists(Application.persistentDataPath + "/Config/" + file + ".xml")) {
                var text = Resources.Load("Config/" + file) as TextAsset;
                if(text != null) {
                    File.WriteAllText(Application.persistentDataPath + "/Config/" + file + ".xml", text.text);
                }
            }
            
            venueConfig = new VenueConfig(Application.persistentDataPath + "/Config/" + file + ".xml");
        }

        /// <summary>
        /// Uses the active scene's name as the config file name.
        /// </summary>
        public void LoadConfig() {
            var scene = SceneManager.GetActiveScene().name;
            LoadConfig(scene);
        }

        public static float[] replayInterStamps {get; protected set;}

        public static long ticks{
            get{
                return _ticks;
            }
            set{
                _ticks = value;
            }
        }

        public static TimeSpan playbackTimeSpan{
            get{
                return new TimeSpan(_ticks);
            }
            set{
                _ticks = value.Ticks;
            }
        }

        public static DateTime playbackBegin, playbackEnd;

        /// <summary>
        /// Live mode always plays at speed 1, and the value set by SetReplaySpeed applies only to
        /// replays.
        /// </summary>
        public static int playbackSpeed {
            get {
                if (replayMode) {
                    return _playbackSpeed;       
                }
                else {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Replays are always in sync. Live mode waits until Update sees enough buffered samples.
        /// </summary>
        public static bool startSynched {
            get {
                if (replayMode) {
                    return true;
                }
                else {
                    return _startSynched;
                }
            }
        }

        /// <summary>
        /// Chooses the replay or the live race from DataManager, depending on replayMode.
        /// </summary>
        public static HRRace loadedRace {
            get{
                if (replayMode) {
                    return DataManager.manager.replayRace;
                }
                else {
                    return DataManager.manager.currentRace;
                }
            }
        }

        public static HREvent loadedEvent {
            get{
                if (replayMode) {
                    return DataManager.manager.replayEvent;
                }
                else {
                    return DataManager.manager.currentEvent;
                }
            }
        }

        /// <summary>
        /// Uses the current playback time.
        /// </summary>
        public static Orientation GetPosition(HRHorse horse) {
            return GetPosition(horse, playbackTimeSpan);
        }

        public static Orientation GetPosition(HRHorse horse, long ticks) {
            return GetPosition(horse, new TimeSpan(ticks));
        }

        /// <summary>
        /// Exactly one camera stays enabled: the isometric one in 2D mode, otherwise the
        /// perspective one. The mode itself only goes to the perspective camera, while the side
        /// goes to both.
        /// </summary>
        public static void SetCameraMode(CameraSystem.MovingCamera.PositionMode mode, bool mode2D, bool left) {
            if(INSTANCE != null) {
                INSTANCE.perCamera.SetMode(mode);

                if (mode2D) {
                    INSTANCE.isoCamera.GetComponent<Camera>().enabled = true;
                    INSTANCE.perCamera.GetComponent<Camera>().enabled = false;
                }
                else {
                    INSTANCE.perCamera.GetComponent<Camera>().enabled = true;
                    INSTANCE.isoCamera.GetComponent<Camera>().enabled = false;
                }

                INSTANCE.perCamera.LeftSide = left;
                INSTANCE.isoCamera.LeftSide = left;
            }
        }

        /// <summary>
        /// Keeps the current 2D state and side. Unlike the full overload, it needs INSTANCE to be
        /// set.
        /// </summary>
        public static void SetCameraMode(CameraSystem.MovingCamera.PositionMode mode) {
            SetCameraMode(mode, INSTANCE.isoCamera.GetComponent<Camera>().enabled, INSTANCE.perCamera.LeftSide);
        }

        public static CameraSystem.MovingCamera.PositionMode GetCameraMode() {
            return INSTANCE.perCamera.Mode;
        }

        /// <summary>
        /// Maps 0..1 inversely onto both cameras: 0 gives distance 0.8 and orthographic size 22,
        /// 0.5 gives 0.4 and 15, and 1 gives 0 and 8.
        /// </summary>
        public static void SetCameraDistanceFactor(float distanceFactor) {
            INSTANCE.perCamera.DistanceFactor = (1 - distanceFactor) * 0.8f;
            INSTANCE.isoCamera.GetComponent<Camera>().orthographicSize = 8 + (1-distanceFactor) * 14;
        }

        /// <summary>
        /// The range is inclusive, so 0 is accepted and stops the playback clock. Out-of-range
        /// values leave the speed unchanged and return false.
        /// </summary>
        public static bool SetReplaySpeed(int speed) {
            if(speed <= MAX_SPEED && speed >= MIN_SPEED) {
                _playbackSpeed = speed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Positions are local to the venue-aligned transform. Headings are converted with
        /// TransformDirection, so the venue rotation applies to both.
        /// </summary>
        public void CalculateFrame() {
            foreach (var horse in horses) {
                horse.orientation = GetPosition(horse.dataHorse);

                //Assigning position
                horse.gameObject.transform.localPosition = horse.orientation.position;

                //Assigning forward vector
                horse.gameObject.transform.forward = transform.TransformDirection(horse.orientation.forward);

                var rawSpeed = 12f;
                // The animation speed is never below 12 while the race runs, or before any state
                // is known. In other states it follows SoG alone. For example, SoG 9 while running
                // gives max(12, 9) / 12 = 1, and SoG 3 when stopped gives 0.25.
                if (currentStats.raceState != null && currentStats.raceState.state != "R") {
                    rawSpeed = 0;
                }
                horse.SetSpeed(Mathf.Max(rawSpeed, horse.orientation.speed) / 12);
            }
        }

        /// <summary>
        /// One ranking snapshot: horses by rank and by last intermediate, the lowest intermediate
        /// reached, the shortest distance left, dismissed horses, and the race state.
        /// </summary>
        public struct Stats{
            public List<HRHorse> horsesByRank;
            public List<HRHorse> horsesByLastSegment;
            public int intermediateIndex;
            public float togo;
            public List<HRHorse> dismissedHorses;
            public RaceState raceState;
        }

        /// <summary>
        /// Runs at most once per CALCULATION_INTERVAL of wall-clock time. The default DateTime
        /// value makes the first call run. Throttled calls keep the previous snapshot. It reads
        /// last_posData, which GetPosition updates, so CalculateFrame must run first in each frame.
        /// </summary>
        public static void RankingFunction() {
            Stats nValue = new Stats();
            if (timeOfLastCalculation.Add(CALCULATION_INTERVAL) <= DateTime.Now) {
                timeOfLastCalculation = DateTime.Now;
                int intermediateIndex = 50;
                nValue.dismissedHorses = new List<HRHorse>();
                if (replayMode) {
                    nValue.horsesByRank = loadedRace.HorseSortByRankAtTime(ticks, ref nValue.dismissedHorses).ToList();
                    nValue.horsesByLastSegment = loadedRace.HorseSortByRankAtIntermediateTime(ticks).ToList();
                }
                else {
                    nValue.horsesByRank = loadedRace.HorseSortByRankAtTime(ticks, ref nValue.dismissedHorses).ToList();
                    nValue.horsesByLastSegment = loadedRace.HorsesSortByRankIntermediate().ToList();
                }
                nValue.raceState = loadedRace.GetState(playbackTimeSpan);

                nValue.togo = 10000000; //Theorically very big indeed
                // togo ends as the shortest distance to finish among ranked horses with data.
                // intermediateIndex ends as the lowest segment any horse has reached, e.g. horses
                // at segments 3 and 5 give 3.
                foreach (var horse in nValue.horsesByRank) {
                    if (horse.last_posData != null && horse.last_posData.data != null && horse.last_posData.data.distanceToFinish < nValue.togo) {
                        nValue.togo = (float) horse.last_posData.data.distanceToFinish;
                    }
                    if (horse.last_interData != null && horse.last_interData.segment < intermediateIndex) {
                        intermediateIndex = horse.last_interData.segment;
                    }
                    horse.last_Interval_posData = horse.last_posData;
                }
                // 50 stays only when no horse has intermediate data. -1 then lets ManageSegments
                // show segments 0 to 2.
                if (intermediateIndex == 50) {
                    intermediateIndex = -1; //Organise in pre-race
                }
                nValue.togo = Mathf.Max(0, nValue.togo); // Preventing negative togo
                nValue.intermediateIndex = intermediateIndex;
                currentStats = nValue;
            }
        }

        /// <summary>
        /// A horse is posed only when it has samples, neither its info state nor its first or last
        /// sample is marked DNS, and its state is ACK. Every other horse is parked below the track
        /// with state "NR" and speed 0. This call also updates last_posData and last_interData as a
        /// side effect.
        /// </summary>
        public static Orientation GetPosition(HRHorse horse, TimeSpan stamp) {
            //Get Position in Global Coordinate System;
            var state = horse.info.state;
            if (horse.positionData.Count > 0 && state != "DNS" && horse.positionData[horse.positionData.Count - 1].data.state.ToUpper().Contains("DNS") == false
            && horse.positionData[0].data.state.ToUpper().Contains("DNS") == false
            && state.Contains("DNS") == false && horse.state == HRHorse.HorseState.ACK) {  
                Vector3 position = horse.GetPosition(stamp);
                // The heading comes from the movement over the last DELTA_INTERVAL.
                Vector3 forward = (position - horse.GetPosition(stamp - DELTA_INTERVAL));

                var posData = horse.GetData(stamp);
                horse.last_posData = posData;
                // Uses the current playback time rather than stamp, so last_interData follows
                // playback even when another moment is queried.
                var interIndex = horse.GetInterIndex(playbackTimeSpan);
                if (interIndex != -1) {
                    horse.last_interData = horse.interTimes[horse.GetInterIndex(playbackTimeSpan)];
                }

                float speed = (float) posData.data.SoG;
                float cog = posData.data.CoG;

                
                // Course over ground turned into a direction by rotating +X about Y, so CoG 0
                // gives +X. It replaces the movement heading when the horse has not moved, or when
                // the two differ by more than COG_TOLERANCE degrees.
                var refForward = Quaternion.Euler(0, -cog, 0) * new Vector3(1, 0, 0);
                if (forward == Vector3.zero) {
                    forward = refForward;
                }

                if (Vector3.Angle (forward, refForward) > COG_TOLERANCE) {
                    forward = refForward;
                }

                // stamp counts from playbackBegin, so speed drops to 0 once playback reaches the
                // last race state.
                if (playbackBegin.Add(stamp) >= playbackEnd) {
                    speed = 0;
                }            

                return new Orientation() {position = position, forward=forward, raceState=state, speed = speed};
            }
            else {
                return new Orientation() {position = new Vector3(0, -5, 0), forward=new Vector3(1, 0, 0), raceState="NR", speed=0};
            }
        }
        
        /// <summary>
        /// The newest controller wins: an earlier one is destroyed. The caught case covers failures
        /// outside the XML parse, such as directory creation or the file write, because VenueConfig
        /// handles its own parse errors.
        /// </summary>
        private void Start() {
            TRACKING_ERROR = false;
            if (INSTANCE != null) {
                Destroy(INSTANCE.gameObject);
            }
            INSTANCE = this;
            
            try {
                LoadConfig();
            }
            catch {
                venueConfig = VenueConfig.defaultConfig;
            }

            transform.position = venueConfig.offset;
            transform.localScale = venueConfig.scale;
            transform.eulerAngles = new Vector3(0, venueConfig.rotation, 0);

            // Replay bounds come from the first and last race states. Live mode leaves
            // playbackBegin for Update to set once data is buffered.
            if (replayMode) {
                playbackBegin = loadedRace.states[0].stamp;
                playbackEnd = loadedRace.states[loadedRace.states.Count - 1].stamp;
                replayInterStamps = ReplayInterSets();
            }
            else {
                _startSynched = false;
            }
            _ticks = 0;
        }

        /// <summary>
        /// Fraction of the replay elapsed at stamp, e.g. 25 s into a 100 s replay gives 0.25. The
        /// result is not clamped.
        /// </summary>
        public static float ReplayPos(DateTime stamp) {
            var elapsed = stamp - playbackBegin;
            var length = playbackEnd - playbackBegin;

            return (float) elapsed.Ticks / (float) length.Ticks;
        }

        /// <summary>
        /// Returns one slot per intermediate, up to the most any horse has, plus two slots at the
        /// end. The second to last holds the A-to-R start transition and the last holds the R-to-F
        /// finish, all as replay fractions. For example, horses with 2, 3 and 3 intermediates give
        /// 5 slots. A transition that never occurs leaves its slot at 0, and when one occurs twice
        /// the later one is kept.
        /// </summary>
        public static float[] ReplayInterSets() {
            int maxInterSets = 0;
            for (int i = 0; i < loadedRace.horses.Count; i++) {
                if (loadedRace.horses[i].interTimes.Count > maxInterSets) {
                    maxInterSets = loadedRace.horses[i].interTimes.Count;
                }
            }

            int[] indexes = new int[maxInterSets + 2];
            float[] returnArray = new float[indexes.Length];

            for (int j = 0; j < indexes.Length-2; j++) {
                var earliest = playbackEnd;
                var horseIndex = 0;
                foreach (var horse in loadedRace.horses) {
                    try {
                        // Finds the horse that reached intermediate j first, so each slot marks
                        // the leader's time.
                        if (horse.interTimes.Count > j && horse.interTimes[j].stamp < earliest ) {
                            earliest = horse.interTimes[j].stamp;
                            indexes[j] = horseIndex;
                        }
                    }
                    catch {
                        
                    }
                    horseIndex++;

                }
                returnArray[j] = ReplayPos(loadedRace.horses[indexes[j]].interTimes[j].stamp);
            }

            for (int i = 1; i < loadedRace.states.Count; i++) {
                if (loadedRace.states[i].state == "F" && loadedRace.states[i-1].state == "R") {
                    returnArray[returnArray.Length-1] = ReplayPos(loadedRace.states[i].stamp);
                }
                if (loadedRace.states[i].state == "R" && loadedRace.states[i-1].state == "A") {
                    returnArray[returnArray.Length-2] =  ReplayPos(loadedRace.states[i].stamp);
                }
            }

            return returnArray;
        }

        /// <summary>
        /// Only scans when fewer scene horses exist than race horses. Data entries whose
        /// referenceHorse is still null are treated as having no scene object yet.
        /// </summary>
        public void ManageHorses() {
            if (horses.Count < loadedRace.horses.Count) {
                foreach (var horseData in loadedRace.horses) {
                    if (horseData.referenceHorse == null) {
                        AddHorse(horseData);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds when the race's segment count differs from the scene's. Once a ranking snapshot
        /// exists, only four segments from the lowest reached intermediate are shown, e.g. index 2
        /// shows segments 2 to 5.
        /// </summary>
        public void ManageSegments() {
            if (loadedRace.segments.Count != segments.Count) {
                ReloadSegments();
            }
            if (currentStats.horsesByLastSegment != null) {
                for (int i = 0; i < segments.Count; i++) {
                    if (i < currentStats.intermediateIndex) {
                        segments[i].SetActive(false);
                    }
                    else if(i > currentStats.intermediateIndex + 3) {
                        segments[i].SetActive(false);
                    }
                    else {
                        segments[i].SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Full rebuild: old objects are destroyed before the race's segments are added again.
        /// </summary>
        public void ReloadSegments() {
            foreach (var segment in segments) {
                Destroy(segment);
            }
            segments.Clear();
            foreach (var segment in loadedRace.segments) {
                AddSegment(segment);
            }
        }

        /// <summary>
        /// A segment whose DynamicSegment name already matches is skipped. "Start" gets the start
        /// prefab with a half-transparent amber line. Every other name uses the generic segment
        /// prefab, and both are parented to this transform.
        /// </summary>
        public void AddSegment(Segment s){
            foreach (GameObject segment in segments) {
                if (segment.GetComponent<DynamicSegment>() != null && segment.GetComponent<DynamicSegment>().name == s.segmentName) {
                    return;
                }
            }
            GameObject gameObject;
            if (s.segmentName == "Start") {
                gameObject = Instantiate(Resources.Load("Prefabs/DynamicStart") as GameObject);
                gameObject.GetComponent<DynamicStart>().LineQuad.GetComponent<MeshRenderer>().materials[0].SetColor("_Color", new Color32(255, 187, 0, 128));
            }
            else {
                gameObject = Instantiate(Resources.Load("Prefabs/DynamicSegment") as GameObject);
            }
            gameObject.gameObject.transform.SetParent(this.gameObject.transform);
            var p1 = s.Point0;
            var p2 = s.Point1;

            if (gameObject.GetComponent<DynamicSegment>() != null) {
                gameObject.GetComponent<DynamicSegment>().SetSegment(p1, p2, s.segmentName);
            }
            else {
                gameObject.GetComponent<DynamicStart>().SetSegment(p1, p2, s.segmentName);
            }

            segments.Add(gameObject);
        }

        /// <summary>
        /// Lines the runners up across the start in lane order, and runs each frame while the race
        /// state is "A". It averages the start points and the start-plus points of every horse that
        /// has them, and gives up if either set is empty.
        /// </summary>
        public void ForceHorses() {
            
            Vector3 startline = Vector3.zero;
            Vector3 startline_plus = Vector3.zero;

            var c = 0;

            foreach(var h in horses) {
                try {
                    startline += h.dataHorse.start_posData.data.position;
                    c++;
                }catch {}
            }

            // Nothing to spread until a runner has start data.
            if (c == 0) {
                return;
            }
            startline /= c;
            c = 0;

            foreach(var h in horses) {
                try {
                    startline_plus += h.dataHorse.start_plus_posData.data.position;
                    c++;
                }catch { }
            }

            if (c == 0) {
                return;
            }
            startline_plus /= c;

            // Ranking runs before this call in Update and only then sets raceState, so
            // horsesByRank is filled when this runs.
            List<HRHorse> laneSortedHorses = new List<HRHorse>(currentStats.horsesByRank.OrderBy(o=>o.info.lane));

            // The start to start-plus direction turned 90 degrees in the XZ plane, so horses
            // spread across the track.
            var forward = (new Vector3(-(startline_plus.z - startline.z), 0, startline_plus.x - startline.x)).normalized;
            float spacing = 1f;

            for (int i = 0; i < laneSortedHorses.Count; i++) {
                // Spread is centred on the average start point with 1-unit steps. For example,
                // with 4 horses the offsets are -2, -1, 0 and 1.
                laneSortedHorses[i].altStartPosition = startline + (i - laneSortedHorses.Count / 2f) * forward * spacing;
                try {
                    laneSortedHorses[i].FilterPositionData();
                }catch {}
            }
        }

        /// <summary>
        /// Spawns a scene horse for one data horse and parents it to this transform, so its
        /// positions use venue coordinates. The jockey is tinted with the race color, and blob,
        /// silk and trail are hidden. The list is then re-sorted by draw number, so list order
        /// differs from spawn order.
        /// </summary>
        public void AddHorse(HRHorse horseData) {
            GameObject go = Instantiate(Resources.Load("Prefabs/MSHorse9") as GameObject);
            var horse = go.GetComponent<Horse>();

            horse.dataHorse = horseData;
            horses.Add(horse);
            horse.transform.position = Vector3.zero;
            if (horseData.info.color != Color.black) {
                horse.skin.material.SetTexture("_MainTex", EQGUI.GetRandomHorseTexture());
            }
            else {   
                horse.skin.material.SetTexture("_MainTex", EQGUI.GetRandomHorseTexture());
            }
            horse.jockey.material.SetColor("_RedSubstitute", horseData.info.raceColor);
            horse.InitialiseGraphics();
            horse.gameObject.transform.SetParent(this.gameObject.transform); // Put all horses in a single parent gameobject
            Utility.RailCollider.Add(horse.gameObject); //Add horses to the rail acceleration
            horse.showBlob = false;
            horse.showSilk = false;
            horse.showTrail = false;
            horses = horses.OrderBy(o=>o.dataHorse.info.drawNumber).ToList(); //Show rankings on screen in a different list

        }

        /// <summary>
        /// Wall-clock time of the last ranking run, shared by every instance.
        /// </summary>
        protected static System.DateTime timeOfLastCalculation;
        /// <summary>
        /// Steps run in a fixed order: spawn, segments, freeze handling, tick advance, posing,
        /// ranking, state reactions, then camera snapping.
        /// </summary>
        private void Update() {
            ManageHorses();
            ManageSegments();

            //Freeze when fastforwarding
            if(freezeCount > 0) {
                freezeCount--;
                if(freezeCount == 0) {
                    Time.timeScale = speedBuffer;
                }
            }

            // Outside a freeze, time runs at the playback speed.
            if (freezeCount == 0) {
                // This also overwrites the speed restored above when a freeze has just ended.
                Time.timeScale = _playbackSpeed;
            }
            if (startSynched) {
                // A jump above 5000 ticks (0.5 ms) since the last frame means ticks was changed
                // from outside, e.g. by seeking. Time then stops for two frames and the cameras
                // snap to their targets.
                if (replayMode & Mathf.Abs(tickBuffer - ticks) > 5000) {
                    hardUpdateFlag = true;
                    freezeCount = 2;
                    speedBuffer = Time.timeScale;
                    Time.timeScale = 0.0f;
                }
                // Uses unscaled time, so a freeze does not stop the clock. For example, a 16 ms
                // frame at speed 4 adds 640,000 ticks (0.064 s).
                _ticks += (long) (Time.unscaledDeltaTime * TimeSpan.TicksPerSecond * playbackSpeed);
                tickBuffer = ticks;

                CalculateFrame();
                
                RankingFunction();

                if(currentStats.raceState != null) {
                    if(currentStats.raceState.state != "R") {
                        // Outside the running state the cameras snap each frame instead of easing.
                        hardUpdateFlag = true;
                    }
                    if(currentStats.raceState.state == "A") {
                        ForceHorses();
                    }
                }

                //Detect Tracking Error
                foreach (var horse in currentStats.horsesByRank) {
                    if (horse.last_posData != null && horse.last_posData.data != null && horse.last_posData.data.state.Contains("DNT")) {
                        TRACKING_ERROR = true;
                        return;
                    }
                }
                if (RESET_TRACKING_ERROR) {
                    TRACKING_ERROR = false;
                }
            }
            else {
                // Live mode waits for the first horse with more than BUFFER_SIZE samples and
                // starts playback at the sample BUFFER_SIZE from the end, e.g. the last sample
                // when BUFFER_SIZE is 1.
                foreach (var horseData in loadedRace.horses) {
                    if (horseData.positionData.Count > BUFFER_SIZE) {
                        if (!_startSynched) {
                            playbackBegin = horseData.positionData[horseData.positionData.Count - BUFFER_SIZE].data.stamp;
                            _startSynched = true;
                        }
                        break;
                    }
                }
            }
            
            // Snaps the target and both cameras at once. The flag is static, so other code can ask
            // for this too.
            if (hardUpdateFlag) {
                hardUpdateFlag = false;
                perCamera.Target.gameObject.GetComponent<TargetController>().HardUpdate();
                perCamera.ForcePosition();
                isoCamera.ForcePosition();
            }
            // A camera more than 50 units from its target snaps on the next frame.
            if(Vector3.Distance(perCamera.gameObject.transform.position, perCamera.CustomTarget.transform.position) > 50) {
                hardUpdateFlag = true;
            }
        }

        /// <summary>
        /// Frames left in a freeze started by a tick jump. Time resumes when the count reaches
        /// zero.
        /// </summary>
        static int freezeCount = 0;

        /// <summary>
        /// Aborts the calculation thread only while its state value is below Aborted. An abort
        /// failure is logged, not thrown.
        /// </summary>
        private void OnDestroy() {
            try {
                if(calculationThread != null && calculationThread.ThreadState < ThreadState.Aborted) {
                    calculationThread.Abort();
                }
            }
            catch {
                UnityEngine.Debug.LogError("Could not abort the calculation thread. Asuming it has been killed by the runtime.");
            }
        }
    }
}
