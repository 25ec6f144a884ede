/*
 * Builds and refreshes the race replay screen and turns button and slider events into calls on the
 * static PlaybackController and its cameras. Start runs once: it pauses playback, fills the
 * timeline, the header texts and the starter, side, silk, bubble and finish lists from the loaded
 * race. Update then shows one group of panels based on the current race state code. At most once
 * per INTERVAL of wall-clock time it rewrites rankings, silks, section captions and bubbles from
 * PlaybackController.currentStats. On every frame it redraws the clock and moves the scroll bar to
 * the playback position. The view handlers share button states: selecting one camera view rotates
 * the other view buttons back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALVAVEX.CameraSystem;
using TALVAVEX.Playback;
using TALVAVEX.IXTEZO.UI.MENU;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

    namespace TALVAVEX.IXTEZO.UI
    {
        /// <summary>
        /// Scene component that links the replay UI widgets, set in the Inspector, to the playback
        /// state; it publishes itself through INSTANCE in Start.
        /// </summary>
        public class UIController : MonoBehaviour
        {
            /// <summary>
            /// Seconds of wall-clock time between the heavier panel refreshes in Update. At 0.2
            /// this gives up to about five refreshes per second, whatever the playback speed.
            /// </summary>
            public float INTERVAL = 0.2f;
            /// <summary>
            /// Wall-clock time of the last panel refresh. It starts at DateTime's default minimum
            /// value, so the first Update always refreshes.
            /// </summary>
            public DateTime LAST_UPDATE;
            /// <summary>
            /// Set in Start, so it is only usable after this component's Start has run.
            /// </summary>
            public static UIController INSTANCE;
            public FinishList finishList;
            public StarterList starterList;
            public LeftArea leftArea;
            public RightArea rightArea;
            public Slider scrollBar;
            public SilkList silkList;
            public Timeline timeline;
            public BubbleManager bubbleManager;
            public DynamicBubbleManager dynamicBubbleManager;
            public RectTransform background;
            public RectTransform startBar;
            public RectTransform lowBar;
            public Text venue;
            public Text clock;
            public Text distance;
            public Text trackinfo;
            public Text raceinfo;
            public Slider camSlider;
            public Slider targetSlider;
            public RotatingButton topButton;
            public RotatingButton sideButton;
            public RotatingButton followButton;
            public RotatingButton dataButton;
            public RotatingButton playButton;

            /// <summary>
            /// Adds value to the zoom slider and then pushes the slider's value to the camera. The
            /// slider applies its own range, so repeated steps stop at its ends.
            /// </summary>
            public void ChangeZoomStep(float value)
            {
                this.camSlider.value+= value;
                this.ChangeZoomValue();
            }

            public void ChangeZoomValue()
            {
                PlaybackController.SetCameraDistanceFactor(this.camSlider.value);
            }

            /// <summary>
            /// Moves the target slider by value horses. With 9 horses one step adds 1/8 = 0.125 to
            /// the slider, then ChangeTargetValue turns the new slider value into an index.
            /// </summary>
            public void ChangeTargetStep(int value)
            {
                this.targetSlider.value += (float) value / (PlaybackController.INSTANCE.horses.Count - 1);
                this.ChangeTargetValue();
            }

            /// <summary>
            /// Maps the 0..1 slider onto a horse index and hands it to the scene's
            /// TargetController. Example: 9 horses give lastIndex 8, and a slider of 0.4 gives 3.2,
            /// which rounds to index 3.
            /// </summary>
            public void ChangeTargetValue()
            {
                float lastIndex = PlaybackController.INSTANCE.horses.Count - 1;
                TargetController component = FindObjectOfType<TargetController>();
                // The raw slider value is stored even when the rounded index stays the same.
                component.targetSlider = this.targetSlider.value;
                int n = Mathf.RoundToInt(lastIndex * component.targetSlider);
                // Leaves targetIndex untouched when the rounding lands on the current horse, so
                // the target is only reassigned on a real change.
                if (n == component.targetIndex)
                    return;
                component.targetIndex = n;
            }

            /// <summary>
            /// Swaps the start bar for the playback bar and scroll bar and starts normal-speed
            /// play. It seeds the scroll position from the second-to-last timeline segment
            /// coordinate, so SEGMENT_COORDS must hold at least two entries.
            /// </summary>
            public void StartReplayClick()
            {
                this.lowBar.gameObject.SetActive(true);
                this.startBar.gameObject.SetActive(false);
                this.scrollBar.gameObject.SetActive(true);
                this.scrollBar.value = this.timeline.SEGMENT_COORDS[this.timeline.SEGMENT_COORDS.Count - 2];
                PlaybackController.SetReplaySpeed(1);
            }

            /// <summary>
            /// Turns the scroll bar fraction into a playback offset in ticks, measured from
            /// playbackBegin. Example: for a 120 s replay window, a value of 0.5 sets ticks to the
            /// tick count of 60 s. Update does the reverse mapping every frame.
            /// </summary>
            public void ScrollValueChange()
            {
                PlaybackController.ticks = (long) ((PlaybackController.playbackEnd - PlaybackController.playbackBegin).Ticks * this.scrollBar.value);
            }

            /// <summary>
            /// Plays or pauses. Only speed 1 counts as playing, so from any other speed, such as
            /// the fast-forward 4, a click sets speed 1.
            /// </summary>
            public void PlayerButtonClick()
            {
                if (PlaybackController.playbackSpeed == 1)
                    PlaybackController.SetReplaySpeed(0);
                else
                    PlaybackController.SetReplaySpeed(1);
            }

            /// <summary>
            /// When leaving normal play, the play button is rotated first so that its face stays in
            /// step with the non-normal speed being set next.
            /// </summary>
            public void FFWButtonClick()
            {
                if (PlaybackController.playbackSpeed == 1)
                    this.playButton.Rotate();
                PlaybackController.SetReplaySpeed(4);
            }

            /// <summary>
            /// Returns to the Welcome2 scene and keeps UIReplayManager's state. HomeButtonClick
            /// loads the same scene but clears that flag.
            /// </summary>
            public void PrevButtonClick()
            {
                UIReplayManager.preserveState = true;
						SceneManager.LoadScene("Welcome2");
            }

            public void HomeButtonClick()
            {
                UIReplayManager.preserveState = false;
						SceneManager.LoadScene("Welcome2");
            }

            /// <summary>
            /// Toggles whether the static bubbles may show; Update applies the flag while state is
            /// R. It also clears every enabled silk and hides each horse's blob, trail and silk, so
            /// all overlays start off again.
            /// </summary>
            public void DataClick()
            {
                this.bubbleManager.shouldBeEnabled=!this.bubbleManager.shouldBeEnabled;
                this.silkList.EnabledSilks.Clear();
                foreach (Horse horse in PlaybackController.INSTANCE.horses)
                {
                    horse.showBlob = false;
                    horse.showTrail = false;
                    horse.showSilk = false;
                }
            }

            /// <summary>
            /// Switches between the perspective and the iso camera, keeping overlay choices across
            /// the switch. Going to iso, any shown silk or blob becomes a trail, the three view
            /// buttons are disabled and horses go into chip mode. Coming back, the stored trail
            /// flag becomes a blob again only in the above or parallel views, and trails are
            /// cleared.
            /// </summary>
            public void PerspectiveClick()
            {
                if (PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled)
                {
                    foreach (Horse horse in PlaybackController.INSTANCE.horses)
                    {
                        // Must run before showBlob is cleared below, because the trail flag is
                        // built from the old blob flag.
                        horse.showTrail = horse.showSilk || horse.showBlob;
                        horse.showBlob = false;
                    }
                    PlaybackController.INSTANCE.isoCamera.GetComponent<Camera>().enabled = true;
                    PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled = false;
                    this.sideButton.Disabled = true;
                    this.topButton.Disabled = true;
                    this.followButton.Disabled = true;
                    foreach (Horse horse in PlaybackController.INSTANCE.horses)
                        horse.chipMode = true;
                }
                else
                {
                    PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled = true;
                    PlaybackController.INSTANCE.isoCamera.GetComponent<Camera>().enabled = false;
                    this.sideButton.Disabled = false;
                    this.topButton.Disabled = false;
                    this.followButton.Disabled = false;
                    foreach (Horse horse in PlaybackController.INSTANCE.horses)
                        horse.chipMode = false;
                    foreach (Horse horse in PlaybackController.INSTANCE.horses)
                    {
                        // The blob is only restored for the top and side view modes; in any other
                        // mode the remembered trail flag is dropped.
                        if (PlaybackController.INSTANCE.perCamera.Mode == MovingCamera.PositionMode.AbovePosition || PlaybackController.INSTANCE.perCamera.Mode == MovingCamera.PositionMode.ParallelToPosition)
                            horse.showBlob = horse.showTrail;
                        else
                            horse.showBlob = false;
                        horse.showTrail = false;
                    }
                }
            }

            /// <summary>
            /// Selects the side camera view. The side button is locked in place, and the follow and
            /// top buttons are rotated back to their isA face when they are not on it. Rotate needs
            /// BlockRotation cleared first to act.
            /// </summary>
            public void SideViewClick()
            {
                // Locking happens before the camera check, so the button stays locked even when
                // the iso camera is active and the rest of the method is skipped.
                this.sideButton.BlockRotation = true;
                if (!PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled)
                    return;
                if (!this.followButton.isA)
                {
                    this.followButton.BlockRotation = false;
                    this.followButton.Rotate();
                }
                if (!this.topButton.isA)
                {
                    this.topButton.BlockRotation = false;
                    this.topButton.Rotate();
                }
                PlaybackController.INSTANCE.perCamera.Mode = MovingCamera.PositionMode.ParallelToPosition;
                // Re-targets the camera at its current Target, so the new mode starts from the
                // horse already being followed.
                PlaybackController.INSTANCE.perCamera.CustomTarget = PlaybackController.INSTANCE.perCamera.Target;
                foreach (Horse horse in PlaybackController.INSTANCE.horses)
                {
                    horse.showBlob = false;
                    horse.showTrail = false;
                }
                // Only while paused (timeScale 0) is the camera snapped to its new pose with
                // ForcePosition; while playing the method returns here.
                if (Time.timeScale != 0.0)
                    return;
                PlaybackController.INSTANCE.perCamera.ForcePosition();
            }

            /// <summary>
            /// Top view works like the side view, with the roles of the buttons swapped. Each
            /// horse's blob is then shown exactly when its silk is shown.
            /// </summary>
            public void TopViewClick()
            {
                this.topButton.BlockRotation = true;
                if (!PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled)
                    return;
                if (!this.sideButton.isA)
                {
                    this.sideButton.BlockRotation = false;
                    this.sideButton.Rotate();
                }
                if (!this.followButton.isA)
                {
                    this.followButton.BlockRotation = false;
                    this.followButton.Rotate();
                }
                PlaybackController.INSTANCE.perCamera.Mode = MovingCamera.PositionMode.AbovePosition;
                PlaybackController.INSTANCE.perCamera.CustomTarget = PlaybackController.INSTANCE.perCamera.Target;
                foreach (Horse horse in PlaybackController.INSTANCE.horses)
                    horse.showBlob = horse.showSilk;
                if (Time.timeScale != 0.0)
                    return;
                PlaybackController.INSTANCE.perCamera.ForcePosition();
            }

            /// <summary>
            /// Follow view. Unlike the side and top handlers, it clears blobs and trails before
            /// checking the camera, so they are also cleared while the iso camera is active. The
            /// follow button is only locked when the perspective camera is active.
            /// </summary>
            public void BackViewClick()
            {
                foreach (Horse horse in PlaybackController.INSTANCE.horses)
                {
                    horse.showBlob = false;
                    horse.showTrail = false;
                }
                if (!PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().enabled)
                    return;
                this.followButton.BlockRotation = true;
                if (!this.sideButton.isA)
                {
                    this.sideButton.BlockRotation = false;
                    this.sideButton.Rotate();
                }
                if (!this.topButton.isA)
                {
                    this.topButton.BlockRotation = false;
                    this.topButton.Rotate();
                }
                PlaybackController.INSTANCE.perCamera.Mode = MovingCamera.PositionMode.FollowPosition;
                PlaybackController.INSTANCE.perCamera.CustomTarget = PlaybackController.INSTANCE.perCamera.Target;
                if (Time.timeScale != 0.0)
                    return;
                PlaybackController.INSTANCE.perCamera.ForcePosition();
            }

            /// <summary>
            /// One-time setup. Playback starts paused with a mid camera distance, and then the
            /// static lists are built. list keeps the official finish order and is used for the
            /// finish table and bubbles. horseSortByDraw keeps draw order and is used for the
            /// starter list, the side areas and the silks.
            /// </summary>
            public void Start()
            {
                UIController.INSTANCE = this;
                PlaybackController.SetReplaySpeed(0);
                PlaybackController.SetCameraDistanceFactor(0.5f);
                // One timeline segment per replay intermediate stamp, each labelled with the
                // stamp's own text.
                foreach (float stamp in PlaybackController.replayInterStamps)
                    this.timeline.AddSegment(stamp, string.Empty + stamp);
                this.venue.text = PlaybackController.loadedEvent.venue.name + " " + PlaybackController.loadedEvent.info.date.ToString("dd/MM/yyyy");
                string condition = " - ";
                string rail = " - ";
                // Empty condition or rail text falls back to " - ", so the track line never shows
                // a blank field.
                if (PlaybackController.loadedRace.condition != string.Empty)
                    condition = PlaybackController.loadedRace.condition;
                if (PlaybackController.loadedRace.rail != string.Empty)
                    rail = PlaybackController.loadedRace.rail;
                this.trackinfo.text = "Track: " + condition + " Rail: " + rail;
                this.raceinfo.text = "Race " + PlaybackController.loadedRace.raceIndex + " | " + PlaybackController.loadedRace.info.name + " | " + PlaybackController.loadedRace.info.length;
                this.starterList.title.text = PlaybackController.loadedRace.info.name + " " + PlaybackController.loadedEvent.info.date.ToString("dd/MM/yyyy") + " " + PlaybackController.loadedEvent.venue.name;
                // The argument true is passed through to HorseSortByOfficialFinishTime. The result
                // is copied into a list because it is indexed and searched below.
                List<HRHorse> list = Enumerable.ToList<HRHorse>(PlaybackController.loadedRace.HorseSortByOfficialFinishTime(true));
                Debug.LogError("UIController.Start: Horses List");
                for (int i = 0; i < list.Count; i++)
                {
                    Debug.LogError("UIController.Start: " + list[i].info.name);
                }
                // A stable sort by draw number, so horses with equal draw numbers keep their
                // finish order.
                List<HRHorse> horseSortByDraw = Enumerable.ToList<HRHorse>(Enumerable.OrderBy<HRHorse, int>(list, o => o.info.drawNumber));
                foreach (HRHorse horse in horseSortByDraw)
                {
                    // The prefix is added only for the time the lists below are built. The name
                    // strings passed in that loop carry "DNT - ", and the loop that follows
                    // removes it again so the finish table shows plain names.
                    if (horse.state == HRHorse.HorseState.DNT)
                        horse.info.name = "DNT - " + horse.info.name;
                }
                int headerCount = 0;
                HRHorse headerHorse = null;
                // Sizes the starter list and left area for every horse, including DNS horses that
                // get no left or right row.
                this.starterList.SetSize(horseSortByDraw.Count);
                this.leftArea.SetSize(horseSortByDraw.Count);
                for (int index = 0; index < horseSortByDraw.Count; ++index)
                {
                    if (horseSortByDraw[index].state != HRHorse.HorseState.DNS)
                    {
                        // silks is indexed by draw number minus one, so draw numbers are expected
                        // to start at 1. The position text here is the draw-order index plus one,
                        // not a race rank.
                        this.leftArea.AddHorse(NSWGUI.silks[horseSortByDraw[index].info.drawNumber - 1], NSWGUI.Desaturate(horseSortByDraw[index].info.raceColor), horseSortByDraw[index].info.name, "-------", string.Empty + (index + 1) + ".", horseSortByDraw[index]);
                        this.rightArea.AddHorse(NSWGUI.silks[horseSortByDraw[index].info.drawNumber - 1], NSWGUI.Desaturate(horseSortByDraw[index].info.raceColor), horseSortByDraw[index].info.name, "-------", string.Empty + (index + 1) + ".", horseSortByDraw[index]);
                    }
                    this.starterList.AddHorse(NSWGUI.silks[horseSortByDraw[index].info.drawNumber - 1], NSWGUI.Desaturate(horseSortByDraw[index].info.raceColor), horseSortByDraw[index].info.name, string.Empty + horseSortByDraw[index].info.lane, horseSortByDraw[index].jockeyName, horseSortByDraw[index].trainerName);
                    this.silkList.AddSilk(horseSortByDraw[index].info.drawNumber - 1, NSWGUI.Desaturate(horseSortByDraw[index].info.raceColor), horseSortByDraw[index]);
                    // Static bubbles are created only for ACK horses.
                    if (list.Contains(horseSortByDraw[index]) && horseSortByDraw[index].state == HRHorse.HorseState.ACK)
                        this.bubbleManager.AddBubble(horseSortByDraw[index]);
                }
                using (List<HRHorse>.Enumerator enumerator = horseSortByDraw.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        HRHorse current = enumerator.Current;
                        // Strips any "DNF - " prefix as well as the "DNT - " one added above. The
                        // bare names are then used, in upper case, in the finish table.
                        if (current.state == HRHorse.HorseState.DNF)
                            current.info.name = current.info.name.Replace("DNF - ", string.Empty);
                        if (current.state == HRHorse.HorseState.DNT)
                            current.info.name = current.info.name.Replace("DNT - ", string.Empty);
                    }
                }
                // One finish-table row per horse, in finish order, with rank, draw, name, lane,
                // top speed in km/h, fastest section, sum of the last sections and distance
                // travelled.
                for (int finishIndex = 0; finishIndex < list.Count; ++finishIndex)
                {
                    HRHorse hrHorse = list[finishIndex];
                    float maxSpeed = 0.0f;
                    // Index 0 of interTimes is skipped both for top speed and for the fastest
                    // section.
                    for (int interIndex = 1; interIndex < hrHorse.interTimes.Count; ++interIndex)
                    {
                        if (hrHorse.interTimes[interIndex].topSpeed > maxSpeed)
                            maxSpeed = (float) hrHorse.interTimes[interIndex].topSpeed;
                    }
                    // Multiplying by 3.6 turns metres per second into km/h; for example, 16.5
                    // gives 59.4.
                    float maxSpeedKmh = maxSpeed * 3.6f;
                    // One day is a start value that any real section time beats. If no section
                    // after index 0 exists it stays, and because TimeSpan.Minutes, Seconds and
                    // Milliseconds ignore whole days it prints as "0:00.00".
                    TimeSpan fastestSection = TimeSpan.FromDays(1.0);
                    for (int interIndex = 1; interIndex < hrHorse.interTimes.Count; ++interIndex)
                    {
                        if (hrHorse.interTimes[interIndex].sectionTime < fastestSection)
                            fastestSection = hrHorse.interTimes[interIndex].sectionTime;
                    }
                    long lastSectionsTicks = 0;
                    bool anyInvalid = false;
                    // Adds up to the last three section times; a horse with fewer sections adds
                    // what it has, and one with none adds 0. If any of those sections is invalid,
                    // the column shows dashes.
                    for (int fromLast = 0; fromLast < Mathf.Min(hrHorse.interTimes.Count, 3); ++fromLast)
                    {
                        if (!hrHorse.interTimes[hrHorse.interTimes.Count - (1 + fromLast)].isValid)
                            anyInvalid = true;
                        lastSectionsTicks += hrHorse.interTimes[hrHorse.interTimes.Count - (1 + fromLast)].sectionTime.Ticks;
                    }
                    TimeSpan lastSections = new TimeSpan(lastSectionsTicks);
                    // Rank defaults to the position in finish order and is replaced by finalRank
                    // when that is positive. DNF and DNT then override the text.
                    int rank = finishIndex + 1;
                    if (hrHorse.finalRank > 0)
                        rank = hrHorse.finalRank;
                    string rankText = string.Empty + rank;
                    if (hrHorse.state == HRHorse.HorseState.DNF)
                        rankText = "DNF";
                    if (hrHorse.state == HRHorse.HorseState.DNT)
                        rankText = "DNT";
                    string lastSectionsText = "---------";
                    if (!anyInvalid)
                        lastSectionsText = lastSections.Minutes.ToString("0") + ":" + lastSections.Seconds.ToString("00") + "." + (lastSections.Milliseconds / 10).ToString("00");
                    this.finishList.AddHorse(string.Empty + rankText, string.Empty + hrHorse.info.drawNumber, hrHorse.info.name.ToUpper(), string.Empty + hrHorse.info.lane, maxSpeedKmh.ToString("0.0"), string.Empty + fastestSection.Minutes.ToString("0") + ":" + fastestSection.Seconds.ToString("00") + "." + (fastestSection.Milliseconds / 10).ToString("00"), string.Empty + lastSectionsText, string.Empty + hrHorse.distanceTraveled.ToString("0.0"));
                    // The horse with the most intermediate entries supplies the column headers. On
                    // a tie, the earlier finisher is kept because the test is strictly greater.
                    if (hrHorse.interTimes.Count > headerCount)
                    {
                        headerCount = hrHorse.interTimes.Count;
                        headerHorse = hrHorse;
                    }
                }
                // With an empty list headerCount stays 0, so headerHorse is never read while null.
                for (int index = 0; index < headerCount; ++index)
                {
                    // The first column runs from "Start" to the first point's name, and each later
                    // column runs from the previous point's name to the current one, with a line
                    // break before "to".
                    if (index == 0)
                        this.finishList.segmentScroll.AddSegment("Start to\n" + headerHorse.interTimes[index].segmentName);
                    else
                        this.finishList.segmentScroll.AddSegment(headerHorse.interTimes[index - 1].segmentName + " to\n" + headerHorse.interTimes[index].segmentName);
                    // Row r of finishList.horses is matched with list[r], which relies on the rows
                    // having been added in list order by the loop above.
                    for (int row = 0; row < this.finishList.horses.Count; ++row)
                    {
                        // A cell is filled only when this horse has an entry for the column, the
                        // entry is valid, and the horse is neither DNT nor DNF. Otherwise both
                        // lines show dashes.
                        if (list[row].interTimes.Count > index && list[row].interTimes[index].isValid && (list[row].state != HRHorse.HorseState.DNT && list[row].state != HRHorse.HorseState.DNF))
                        {
                            IntermediateTime interTime = list[row].interTimes[index];
                            // First line: the cumulative time and the rank at that point in
                            // brackets. Second line: that section's own time in parentheses. Both
                            // are in m:ss.hh format.
                            this.finishList.horses[row].AddSegment(string.Empty + interTime.intermediateTime.Minutes.ToString("0") + ":" + interTime.intermediateTime.Seconds.ToString("00") + "." + (interTime.intermediateTime.Milliseconds / 10).ToString("00") + " [" + interTime.rank + "]", "(" + interTime.sectionTime.Minutes.ToString("0") + ":" + interTime.sectionTime.Seconds.ToString("00") + "." + (interTime.sectionTime.Milliseconds / 10).ToString("00") + ")");
                        }
                        else
                            this.finishList.horses[row].AddSegment("---------", "---------");
                    }
                }
                // Scrolls both lists back to the top after filling them.
                this.starterList.content.anchoredPosition = Vector2.zero;
                this.starterList.scrollRect.verticalScrollbar.value = 0.0f;
                this.finishList.content.anchoredPosition = Vector2.zero;
                this.finishList.horsesScrollView.verticalScrollbar.value = 0.0f;
            }

            /// <summary>
            /// Runs every frame. It first picks which panels show for the current state code. A
            /// code other than R, S, A or F leaves the previous visibility as it was.
            /// </summary>
            public void Update()
            {
                if (PlaybackController.currentStats.raceState.state == "R")
                {
                    this.finishList.gameObject.SetActive(false);
                    this.starterList.gameObject.SetActive(false);
                    this.background.gameObject.SetActive(false);
                    // While racing, the static bubbles follow the DataClick toggle, and the other
                    // live panels are always shown.
                    this.bubbleManager.gameObject.SetActive(this.bubbleManager.shouldBeEnabled);
                    this.dynamicBubbleManager.gameObject.SetActive(true);
                    this.leftArea.gameObject.SetActive(true);
                    this.rightArea.gameObject.SetActive(true);
                }
                if (PlaybackController.currentStats.raceState.state == "S" || PlaybackController.currentStats.raceState.state == "A")
                {
                    this.background.gameObject.SetActive(true);
                    this.finishList.gameObject.SetActive(false);
                    this.starterList.gameObject.SetActive(true);
                    this.bubbleManager.gameObject.SetActive(false);
                    this.dynamicBubbleManager.gameObject.SetActive(false);
                    this.leftArea.gameObject.SetActive(false);
                    this.rightArea.gameObject.SetActive(false);
                }
                if (PlaybackController.currentStats.raceState.state == "F")
                {
                    this.background.gameObject.SetActive(true);
                    this.finishList.gameObject.SetActive(true);
                    this.starterList.gameObject.SetActive(false);
                    this.bubbleManager.gameObject.SetActive(false);
                    this.dynamicBubbleManager.gameObject.SetActive(false);
                    this.leftArea.gameObject.SetActive(false);
                    this.rightArea.gameObject.SetActive(false);
                }
                // The throttled refresh. It runs when INTERVAL seconds of wall-clock time have
                // passed, so it also runs while playback is paused.
                if (LAST_UPDATE.AddSeconds(this.INTERVAL) < DateTime.Now)
                {
                    this.leftArea.SetSize(PlaybackController.currentStats.horsesByRank.Count);
                    this.rightArea.SetSize(PlaybackController.currentStats.horsesByLastSegment.Count);
                    this.distance.text = PlaybackController.currentStats.togo.ToString("0") + "m";
                    // All left rows and silks are hidden first. The loop below then re-shows only
                    // the ranked horses, so horses dropped from the ranking disappear.
                    foreach (StandingContainer standingContainer in this.leftArea.horses)
                        standingContainer.gameObject.SetActive(false);
                    foreach (Silk silk in this.silkList.silks)
                        silk.gameObject.SetActive(false);
                    for (int index = 0; index < PlaybackController.currentStats.horsesByRank.Count; ++index)
                    {
                        Debug.LogWarning("LEFT AREA: " + PlaybackController.currentStats.horsesByRank[index].info.name+" "+PlaybackController.currentStats.horsesByRank[index].state);
                        try
                        {
                            // ACK horses show their silk button with their rank. The rank is -2
                            // when the race was not tracked. All other states get -1 and their
                            // silk visibility is left off.
                            if (PlaybackController.currentStats.horsesByRank[index].state == HRHorse.HorseState.ACK)
                            {
                                if (PlaybackController.loadedRace.didTrack)
                                    PlaybackController.currentStats.horsesByRank[index].SILK_BUTTON.SetRank(index + 1);
                                else
                                    PlaybackController.currentStats.horsesByRank[index].SILK_BUTTON.SetRank(-2);
                                PlaybackController.currentStats.horsesByRank[index].SILK_BUTTON.gameObject.SetActive(true);
                            }
                            else
                                PlaybackController.currentStats.horsesByRank[index].SILK_BUTTON.SetRank(-1);
                            StandingContainer leftStanding = PlaybackController.currentStats.horsesByRank[index].LEFT_STANDING;
                            leftStanding.gameObject.SetActive(true);
                            ((RectTransform) leftStanding.transform).anchoredPosition = new Vector2(0.0f, -15 + index * -25);
                            if (PlaybackController.loadedRace.didTrack)
                                leftStanding.position.text = string.Empty + (index + 1) + ".";
                            else
                                leftStanding.position.text = string.Empty;
                            if (PlaybackController.currentStats.horsesByRank[index].state == HRHorse.HorseState.DNT)
                                leftStanding.value.text = "----------";
                            else
                                switch (this.leftArea.displayMode)
                                {
                                    case LeftArea.Mode.Speed:
                                        leftStanding.value.text = (leftStanding.referenceHorse.last_Interval_posData.data.SoG * 3.59999990463257).ToString("0.0") + " km/h";
                                        break;
                                    case LeftArea.Mode.ToGo:
                                        leftStanding.value.text = string.Empty + leftStanding.referenceHorse.last_Interval_posData.data.distanceToFinish.ToString("0.0") + " m";
                                        break;
                                    case LeftArea.Mode.Behind:
                                        // The gap is measured against horsesByRank[0], the current
                                        // leader. The absolute value keeps it positive, and the
                                        // leader itself shows 0.0 m.
                                        leftStanding.value.text = string.Empty + Mathf.Abs((float) (PlaybackController.currentStats.horsesByRank[0].last_Interval_posData.data.distanceToFinish - leftStanding.referenceHorse.last_Interval_posData.data.distanceToFinish)).ToString("###0.0") + " m";
                                        break;
                                }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError(PlaybackController.currentStats.horsesByRank[index].info.name + " " + ex.ToString());
                        }
                    }

                    // Lays the visible silks out in a row 40 units apart, in silkList order; the
                    // third visible silk sits at x = 80.
                    int silkSlot = 0;
                    foreach (Silk silk in this.silkList.silks)
                    {
                        if (silk.gameObject.activeSelf)
                        {
                            ((RectTransform) silk.transform).anchoredPosition = new Vector2(silkSlot * 40, 0.0f);
                            ++silkSlot;
                        }
                    }
                    // Dismissed horses are appended after the ranked silks with rank -1. They
                    // continue the same slot count, so they never overlap.
                    foreach (HRHorse dismissedHorse in PlaybackController.currentStats.dismissedHorses)
                    {
                        dismissedHorse.SILK_BUTTON.gameObject.SetActive(true);
                        dismissedHorse.SILK_BUTTON.SetRank(-1);
                        ((RectTransform) dismissedHorse.SILK_BUTTON.transform).anchoredPosition = new Vector2(silkSlot * 40, 0.0f);
                        ++silkSlot;
                    }

                    string previousPoint = "Start";
                    string currentPoint = string.Empty;
                    this.rightArea.displaySection.text = string.Empty;
                    // The section caption follows horsesByLastSegment[0]. Its current intermediate
                    // is located in its own interTimes, and the previous entry's name, or "Start"
                    // when it is the first, forms the "from" half.
                    if (PlaybackController.currentStats.horsesByLastSegment.Count > 0 && PlaybackController.currentStats.horsesByLastSegment[0].last_interData != null)
                    {
                        currentPoint = PlaybackController.currentStats.horsesByLastSegment[0].last_interData.segmentName;
                        int index = PlaybackController.currentStats.horsesByLastSegment[0].interTimes.IndexOf(PlaybackController.currentStats.horsesByLastSegment[0].last_interData);
                        if (index > 0)
                            previousPoint = PlaybackController.currentStats.horsesByLastSegment[0].interTimes[index - 1].segmentName;
                        this.rightArea.displaySection.text = previousPoint + " - " + currentPoint;
                    }
                    else
                        this.rightArea.displaySection.text = string.Empty;
                    foreach (StandingContainer standingContainer in this.rightArea.horses)
                        standingContainer.gameObject.SetActive(false);
                    // Right rows are shown in horsesByLastSegment order. Horses without a
                    // RIGHT_STANDING are skipped and stay hidden.
                    for (int index = 0; index < PlaybackController.currentStats.horsesByLastSegment.Count; ++index)
                    {
                        HRHorse hrHorse = PlaybackController.currentStats.horsesByLastSegment[index];
                        StandingContainer rightStanding = PlaybackController.currentStats.horsesByLastSegment[index].RIGHT_STANDING;
                        if (rightStanding != null)
                        {
                            try
                            {
                                string valueText = "-------";
                                rightStanding.value.color = Color.grey;
                                // GetInterIndex is given the current playback offset. A horse at
                                // the same segment as the leader's last intermediate is shown in
                                // white with its time, and any other horse is shown grey with
                                // dashes.
                                int interIndex = hrHorse.GetInterIndex(new TimeSpan(PlaybackController.ticks));
                                if (interIndex >= 0 && PlaybackController.currentStats.horsesByLastSegment[0].last_interData != null && hrHorse.interTimes[interIndex].segment == PlaybackController.currentStats.horsesByLastSegment[0].last_interData.segment)
                                {
                                    rightStanding.value.color = Color.white;
                                    if (hrHorse.interTimes[interIndex].isValid && hrHorse.state != HRHorse.HorseState.DNT)
                                    {
                                        switch (this.rightArea.displayMode)
                                        {
                                            case RightArea.Mode.Intermediate:
                                                TimeSpan intermediateTime = hrHorse.interTimes[interIndex].intermediateTime;
                                                // The time is truncated to hundredths by taking the
                                                // first two digits of the zero-padded milliseconds.
                                                // For example, 7 ms gives "007", which becomes "00".
                                                valueText = string.Empty + intermediateTime.Minutes.ToString("0") + ":" + intermediateTime.Seconds.ToString("00") + "." + intermediateTime.Milliseconds.ToString("000").Substring(0, 2) + string.Empty;
                                                break;
                                            case RightArea.Mode.Section:
                                                TimeSpan sectionTime = hrHorse.interTimes[interIndex].sectionTime;
                                                // Section mode shows only seconds and hundredths.
                                                // Any whole minutes of the section are not
                                                // displayed.
                                                valueText = string.Empty + Mathf.Abs(sectionTime.Seconds).ToString() + "." + Mathf.Abs(sectionTime.Milliseconds).ToString("000").Substring(0, 2) + string.Empty;
                                                break;
                                        }
                                    }
                                }
                                rightStanding.value.text = valueText;
                                rightStanding.gameObject.SetActive(true);
                                ((RectTransform) rightStanding.transform).anchoredPosition = new Vector2(0.0f, -15 + index * -25);
                                if (PlaybackController.loadedRace.didTrack)
                                    rightStanding.position.text = string.Empty + (index + 1) + ".";
                                else
                                    rightStanding.position.text = string.Empty;
                            }
                            catch (Exception ex)
                            {
                                Debug.LogError(hrHorse.info.name + " " + ex.ToString());
                            }
                        }
                    }
                    // Fills the two last-section lines of each ranked horse's bubble. With
                    // interIndex -1 both lines stay empty. With 0 only the latest line appears,
                    // starting from "Start". From 1 upward both appear.
                    for (int index = 0; index < PlaybackController.currentStats.horsesByRank.Count; ++index)
                    {
                        try
                        {
                            HRHorse hrHorse = PlaybackController.currentStats.horsesByRank[index];
                            hrHorse.BUBBLE.last2Caption.text = string.Empty;
                            hrHorse.BUBBLE.last2Value.text = string.Empty;
                            hrHorse.BUBBLE.lastCaption.text = string.Empty;
                            hrHorse.BUBBLE.lastValue.text = string.Empty;
                            int interIndex = hrHorse.GetInterIndex(new TimeSpan(PlaybackController.ticks));
                            string lastFrom = "Start";
                            string last2From = "Start";
                            IntermediateTime lastInter = new IntermediateTime();
                            IntermediateTime last2Inter = new IntermediateTime();
                            if (interIndex > 0)
                                last2Inter = hrHorse.interTimes[interIndex - 1];
                            if (interIndex >= 0)
                                lastInter = hrHorse.interTimes[interIndex];
                            // Replace removes every letter m from the segment name, not only a
                            // trailing unit, so captions show the bare names.
                            if (interIndex > 0)
                                lastFrom = hrHorse.interTimes[interIndex - 1].segmentName.Replace("m", string.Empty);
                            if (interIndex > 1)
                                last2From = hrHorse.interTimes[interIndex - 2].segmentName.Replace("m", string.Empty);
                            hrHorse.BUBBLE.speedValue.text = (hrHorse.last_Interval_posData.data.SoG * 3.59999990463257).ToString("0.0");
                            hrHorse.BUBBLE.behindValue.text = Mathf.Abs((float) (PlaybackController.currentStats.horsesByRank[0].last_Interval_posData.data.distanceToFinish - hrHorse.last_Interval_posData.data.distanceToFinish)).ToString("###0.0");
                            TimeSpan timeSpan;
                            if (interIndex >= 0)
                            {
                                timeSpan = lastInter.sectionTime;
                                string sectionText = string.Empty + timeSpan.Seconds.ToString("00") + "." + timeSpan.Milliseconds.ToString("000").Substring(0, 2) + string.Empty;
                                hrHorse.BUBBLE.lastCaption.text = lastFrom + " - " + lastInter.segmentName.Replace("m", string.Empty) + ":";
                                hrHorse.BUBBLE.lastValue.text = sectionText;
                            }
                            if (interIndex > 0)
                            {
                                timeSpan = last2Inter.sectionTime;
                                string sectionText = string.Empty + timeSpan.Seconds.ToString("00") + "." + timeSpan.Milliseconds.ToString("000").Substring(0, 2) + string.Empty;
                                hrHorse.BUBBLE.last2Caption.text = last2From + " - " + last2Inter.segmentName.Replace("m", string.Empty) + ":";
                                hrHorse.BUBBLE.last2Value.text = sectionText;
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError(PlaybackController.currentStats.horsesByRank[index].info.name + " " + ex.ToString());
                        }
                    }
                    // Stamped only after a full refresh, so the next one follows INTERVAL seconds
                    // after this one finished.
                    this.LAST_UPDATE = DateTime.Now;
                }
                // The clock runs every frame. The minutes and seconds come from the race state's
                // rnTime. While the state code contains R, hundredths are added, taken from how
                // far the playback time is ahead of rnTime.
                RaceState raceState = PlaybackController.currentStats.raceState;
                TimeSpan raceTime = raceState.rnTime;
                TimeSpan playbackTime = PlaybackController.playbackTimeSpan;
                int fractionMillis = (playbackTime - raceTime).Milliseconds;
                if (raceState.state.Contains("R"))
                    this.clock.text = string.Empty + raceTime.Minutes.ToString("00") + ":" + Mathf.Abs(raceTime.Seconds).ToString("00") + "." + Mathf.Abs(fractionMillis).ToString("000").Substring(0, 2);
                else
                    this.clock.text = string.Empty + raceTime.Minutes.ToString("00") + ":" + Mathf.Abs(raceTime.Seconds).ToString("00");
                // Puts the scroll bar at the playback offset as a fraction of the window. This is
                // the reverse of ScrollValueChange, so 60 s into a 120 s window shows 0.5.
                this.scrollBar.value = (float) ((double) PlaybackController.ticks / (PlaybackController.playbackEnd - PlaybackController.playbackBegin).Ticks);
            }
        }
    }
