/*
 * Builds the scrollable replay browser. SetMode clears the list and fills it with archive, event
 * or race rows for the chosen mode, while SelectEventArchive, SelectEvent and Back move between
 * levels by setting the static selections before calling SetMode. Mode, selections and
 * preserveState are static, so they outlive a scene change and let UIMainMenu reopen the same
 * view. FixedUpdate rebuilds the global views when ReplayDataManager's operation counter grows and
 * leaves Download mode once the data is ready; SetFinishScreen fills the finish table for one
 * replay, and Update keeps the scroll offset in range.
 */
using TALVAVEX.Default;
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI.MENU
{
    public class UIReplayManager : MonoBehaviour
    {
        public static bool preserveState;
        public static UIReplayManager INSTANCE = null;

        /// <summary>
        /// Order matters: FixedUpdate treats every value from TimeGlobal onward as a global view
        /// that needs live refresh.
        /// </summary>
        public enum Mode
        {
            Disabled,
            Download,
            MonthLocal,
            TimeLocal,
            EventLocal,
            DetailLocal,
            TimeGlobal,
            MonthGlobal,
            EventGlobal
        }

        /// <summary>
        /// Shared by all instances; UIMainMenu reads it to pick captions and to decide when Back
        /// leaves the browser.
        /// </summary>
        public static Mode currentMode;
        /// <summary>
        /// Public copy of currentMode, refreshed each FixedUpdate.
        /// </summary>
        public       Mode DEBUG_MODE;
         
        public UIEventArchiveContainer  archivePrefab;
        public UIEventContainer         eventPrefab;
        public UIRaceContainer          racePrefab;
        public UILocalRaceContainer     localRacePrefab;

        public RectTransform container;
        public ScrollRect scrollRect;
        public UITimeManager timeManager;

        /// <summary>
        /// Last ReplayDataManager.opCounter seen; a higher counter triggers a rebuild.
        /// </summary>
        public int         lastOpCounter;
        /// <summary>
        /// Archive chosen at the time level; SetMode needs it set for the month views.
        /// </summary>
        public static ReplayEventArchive selectedArchive;
        /// <summary>
        /// Event chosen at the month level; SetMode needs it set for the event views.
        /// </summary>
        public static ReplayEvent        selectedEvent;

        public FinishList         finishList;
        public GameObject refreshButton;
        public UIDownloadIndicator indicator;

        public void Start()
        {
            INSTANCE = this;
        }

        public System.DateTime lastUpdate;
        public void         FixedUpdate()
        {
            this.DEBUG_MODE = currentMode;
            // By enum order this covers TimeGlobal, MonthGlobal and EventGlobal, and the check
            // runs at most once a second.
            if (currentMode >= Mode.TimeGlobal)
            {
                if (lastUpdate.AddSeconds(1) < System.DateTime.Now)
                {
                    lastUpdate = System.DateTime.Now;

                    if (ReplayDataManager.INSTANCE.opCounter > lastOpCounter)
                    {
                        lastOpCounter = ReplayDataManager.INSTANCE.opCounter;
                        // Rebuilding the same mode redraws the current list from the updated data.
                        this.SetMode(currentMode);
                    }
                }
            }

            // SetMode shows the indicator only for Download, so this leaves that view as soon as
            // jsonDownloadState reaches 1.
            if (indicator.gameObject.activeSelf)
                if (ReplayDataManager.INSTANCE.jsonDownloadState == 1)
                    SetMode(Mode.TimeGlobal);
        }
        /// <summary>
        /// Moves one level up: Detail to Event, Event to Month, Month to Time, and Time or Download
        /// to Disabled. Local and global stay apart, and the selection belonging to the level being
        /// left is cleared. Disabled does nothing.
        /// </summary>
        public void Back()
        {
            if (currentMode == Mode.Download || currentMode == Mode.TimeLocal || currentMode == Mode.TimeGlobal)
            {
                this.SetMode(Mode.Disabled);
            }
            else if( currentMode == Mode.MonthGlobal)
            {
                this.SetMode(Mode.TimeGlobal);
                selectedArchive = null;
            }
            else if (currentMode == Mode.MonthLocal)
            {
                this.SetMode(Mode.TimeLocal);
                selectedArchive = null;
            }
            else if (currentMode == Mode.EventGlobal)
            {
                this.SetMode(Mode.MonthGlobal);
                selectedEvent = null;
            }
            else if (currentMode == Mode.EventLocal)
            {
                this.SetMode(Mode.MonthLocal);
                selectedEvent = null;
            }
            else if (currentMode == Mode.DetailLocal)
            {
                // Going from the detail view back to the race list keeps selectedEvent so that
                // EventLocal can rebuild that list.
                this.SetMode(Mode.EventLocal);
            }
        }

        /// <summary>
        /// Fills the finish table from replay.metaHorses. Each horse gets one row with rank, draw,
        /// name, lane, top speed, best section, last-three-sections total and distance; then one
        /// segment column is added per intermediate, taken from the horse with the most
        /// intermediates.
        /// </summary>
        public void     SetFinishScreen(ReplayFile replay)
        {
            finishList.bufferReplayFile = replay;

            // Old rows are destroyed and the list is emptied before new ones are added, so each
            // call starts from an empty table.
            foreach( SegmentHorse child in finishList.horses)
                Destroy(child.gameObject);

            finishList.horses.Clear();

            var horses = replay.metaHorses;
            int intermediateCount = 0;
            HRHorse longestInterHorse = null;

            for (int hci = 0; hci < horses.Count; hci ++)
            {
                var horse = horses[hci];

                float tSpeed = 0;
                // Index 0 is skipped for both top speed and best section; both scans start at
                // index 1.
                for (int j = 1; j < horse.interTimes.Count; j++)
                {
                    if (horse.interTimes[j].topSpeed > tSpeed)
                    {
                        tSpeed = (float)horse.interTimes[j].topSpeed;
                    }
                }

                // The largest top speed is scaled by 3.6 for display, e.g. 16.5 shows as 59.4.
                tSpeed = tSpeed * 3.6f;

                // One day acts as a ceiling, and zero-length sections are ignored. If no section
                // qualifies the ceiling stays, and its minutes, seconds and milliseconds are all
                // zero, so it prints 0:00.00.
                System.TimeSpan bestSectionTime = System.TimeSpan.FromDays(1d);
                for (int j = 1; j < horse.interTimes.Count; j++)
                {
                    if (horse.interTimes[j].sectionTime < bestSectionTime && horse.interTimes[j].sectionTime.Ticks != 0)
                    {
                        bestSectionTime = horse.interTimes[j].sectionTime;
                    }
                }

                long totalTicks = 0;
                bool invalidTime = false;
                // Sums up to the last three section times, counting back from the end of the list;
                // one invalid entry among them turns the text into dashes. E.g. sections of 12.34
                // s, 11.50 s and 11.80 s sum to 35.64 s, printed 0:35.64, since milliseconds
                // divided by 10 give hundredths.
                for (int j = 0; j < Mathf.Min(horse.interTimes.Count, 3); j++)
                {
                    if(horse.interTimes[horse.interTimes.Count - (1 + j)].isValid == false)
                        invalidTime = true;

                    totalTicks += horse.interTimes[horse.interTimes.Count - (1 + j)].sectionTime.Ticks;
                }

                System.TimeSpan last3Fsection = new System.TimeSpan(totalTicks);

                // List position plus one is the fallback rank when finalRank is not positive; DNF
                // and DNT then replace the number with their label.
                int rank = hci + 1;
                if (horse.finalRank > 0)
                {
                    rank = horse.finalRank;
                }

                string rankString = "" + rank;
                if (horse.state == HRHorse.HorseState.DNF)
                    rankString = "DNF";
                if (horse.state == HRHorse.HorseState.DNT)
                    rankString = "DNT";

                string  last3FText = "---------";

                if (!invalidTime)
                {
                    last3FText = last3Fsection.Minutes.ToString("0")+":"+last3Fsection.Seconds.ToString("00")+"."+(last3Fsection.Milliseconds / 10).ToString("00");
                }

                finishList.AddHorse("" +rankString
                    , ""+ horse.info.drawNumber
                    , horse.info.name.ToUpper()
                    , "" + horse.info.lane
                    , tSpeed.ToString("0.0")
                    , "" + bestSectionTime.Minutes.ToString("0") + ":" + bestSectionTime.Seconds.ToString("00") + "." + (bestSectionTime.Milliseconds / 10).ToString("00")
                    , ""+last3FText
                    , "" + horse.distanceTraveled.ToString("0.0")
                    );

                // Keeps the first horse with the most intermediates; its segment names label every
                // column.
                if (horse.interTimes.Count > intermediateCount)
                {
                    intermediateCount = horse.interTimes.Count;
                    longestInterHorse = horse;
                }
            }

            // Column 0 is labelled from the start to the first segment name, and each later column
            // from the previous name to the current one.
            for (int i = 0; i < intermediateCount; i ++)
            {
                if (i == 0)
                {
                    finishList.segmentScroll.AddSegment("Start to\n" + longestInterHorse.interTimes[i].segmentName);
                }
                else
                {
                    finishList.segmentScroll.AddSegment(
                          longestInterHorse.interTimes[i - 1].segmentName
                        + " to\n"
                        + longestInterHorse.interTimes[i].segmentName
                    );
                }

                // horses[hi] and finishList.horses[hi] are read in step, which requires one finish
                // row per horse, added above in the same order. A cell shows the intermediate time
                // with its rank and the section time in brackets. It shows dashes when the horse
                // lacks that intermediate, the intermediate is invalid, or the horse is DNF or
                // DNT.
                for (int hi = 0; hi < finishList.horses.Count; hi++)
                {
                    if (horses[hi].interTimes.Count > i)
                    {
                        if (horses[hi].interTimes[i].isValid)
                        {
                            if (horses[hi].state != HRHorse.HorseState.DNT &&
                                horses[hi].state != HRHorse.HorseState.DNF)
                            {
                                var inter = horses[hi].interTimes[i];
                                finishList.horses[hi].AddSegment("" + inter.intermediateTime.Minutes.ToString("0")
                                    + ":" + inter.intermediateTime.Seconds.ToString("00") 
                                    + "." + (inter.intermediateTime.Milliseconds / 10).ToString("00") + " [" +inter.rank +"]",

                                    "(" + inter.sectionTime.Minutes.ToString("0")
                                    + ":" + inter.sectionTime.Seconds.ToString("00")
                                    + "." + (inter.sectionTime.Milliseconds / 10).ToString("00")+")");
                            }
                            else
                            {
                                finishList.horses[hi].AddSegment("---------", "---------");
                            }
                        }
                        else
                        {
                            finishList.horses[hi].AddSegment("---------", "---------");
                        }
                    }
                    else
                    {
                        finishList.horses[hi].AddSegment("---------", "---------");
                    }

                }
            }

            // Fallback text used when the replay has no race condition.
            string raceCondition = "Track: - Rail: -";
            if (finishList.bufferReplayFile.racecondition != null)
            {
                raceCondition = "Track: " + finishList.bufferReplayFile.racecondition.trackCondition + " " + "Rail: " + finishList.bufferReplayFile.racecondition.railPosition;
            }

            UICondition.Set(finishList.bufferReplayFile.venueName, raceCondition, "Race " + finishList.bufferReplayFile.raceNumber + " | " + finishList.bufferReplayFile.raceName + " | " + finishList.bufferReplayFile.raceLength);
        }

        /// <summary>
        /// Rebuilds the browser for a mode. It hides the indicator, refresh button and finish
        /// table, clears the condition bar and list rows, then shows what the mode needs and stores
        /// the mode in currentMode. Month and event modes need their selection; without it they
        /// rebuild currentMode instead and leave it unchanged.
        /// </summary>
        public void     SetMode(Mode mode)
        {
            this.indicator.gameObject.SetActive(false);
            this.refreshButton.SetActive(false);

            // The first four children are kept and only rows added after them are removed; Destroy
            // takes effect at the end of the frame, so childCount does not shrink during the loop.
            for (int i = 4; i < container.childCount; i++)
            {
                Destroy(container.GetChild(i).gameObject);
            }

            finishList.gameObject.SetActive(false);
            
            UICondition.Reset();

            if (mode == Mode.TimeGlobal)
            {
                this.refreshButton.SetActive(true);
            }

            switch (mode)
            {
                case Mode.Download:
                    
                    this.indicator.gameObject.SetActive(true);
                    currentMode = mode;
                    break;
                case Mode.DetailLocal:
                    finishList.gameObject.SetActive(true);
                    currentMode = mode;
                    break;
                case Mode.Disabled:
                    
                    selectedArchive = null;
                    selectedEvent = null;
                    currentMode = mode;
                    break;
                case Mode.TimeGlobal:
                    selectedArchive = null;
                    selectedEvent = null;

                    // Rows are 95 units apart and stacked downward, and the container is sized to
                    // fit, e.g. three archives sit at 0, -95 and -190 with a height of 285.
                    for (int archiveIndex = 0; archiveIndex < ReplayDataManager.INSTANCE.archives.Count; archiveIndex ++)
                    {
                        var archive = ReplayDataManager.INSTANCE.archives[archiveIndex];
                        var arc = Instantiate(archivePrefab);

                        arc.gameObject.SetActive(true);
                        arc.transform.SetParent(container);
                        arc.transform.localScale = Vector3.one;
                        arc.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, archiveIndex * -95);
                        // Keeps the prefab's height and sets the width offset to zero, so the
                        // row's width follows its anchors.
                        arc.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0, arc.transform.GetComponent<RectTransform>().sizeDelta.y);

                        arc.archive = archive;

                        arc.caption.text = archive.caption;
                        container.sizeDelta = new Vector2(container.sizeDelta.x , (95) * (archiveIndex+1));
                    }
                    currentMode = mode;
                    break;
                case Mode.TimeLocal:
                    selectedArchive = null;
                    selectedEvent = null;

                    for (int archiveIndex = 0; archiveIndex < ReplayDataManager.INSTANCE.localArchives.Count; archiveIndex++)
                    {
                        var archive = ReplayDataManager.INSTANCE.localArchives[archiveIndex];
                        var arc = Instantiate(archivePrefab);

                        arc.gameObject.SetActive(true);
                        arc.transform.SetParent(container);
                        arc.transform.localScale = Vector3.one;
                        arc.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, archiveIndex * -95);
                        arc.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0, arc.transform.GetComponent<RectTransform>().sizeDelta.y);

                        arc.archive = archive;

                        arc.caption.text = archive.caption;
                        container.sizeDelta = new Vector2(container.sizeDelta.x, (95) * (archiveIndex + 1));
                    }
                    currentMode = mode;
                    break;

                case Mode.MonthLocal:
                case Mode.MonthGlobal:
                    selectedEvent = null;

                    if (selectedArchive != null)
                    {
                        for (int eventIndex = 0; eventIndex < selectedArchive.events.Count; eventIndex ++)
                        {
                            var evt = selectedArchive.events[eventIndex];

                            var ev = Instantiate(eventPrefab);

                            ev.gameObject.SetActive(true);
                            ev.transform.SetParent(container);
                            ev.transform.localScale = Vector3.one;
                            ev.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, eventIndex * -95);
                            ev.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0, ev.transform.GetComponent<RectTransform>().sizeDelta.y);

                            ev.replayEvent = evt;

                            // Uses the venue of the event's first replay, so each event listed
                            // here needs at least one replay.
                            ev.caption.text = evt.replays[0].venueName.ToUpper() +" - "+evt.DateString().ToUpper();
                            container.sizeDelta = new Vector2(container.sizeDelta.x, (95) * (eventIndex + 1));
                        }
                        currentMode = mode;
                    }
                    else
                        this.SetMode(currentMode);
                    break;
                case Mode.EventLocal:

                    if (selectedEvent != null)
                    {
                        for (int fileIndex = 0; fileIndex < selectedEvent.replays.Count; fileIndex++)
                        {
                            var file = selectedEvent.replays[fileIndex];
                            // Local races use the local row prefab; EventGlobal below uses
                            // racePrefab, whose rows can download.
                            var re = Instantiate(localRacePrefab);

                            re.gameObject.SetActive(true);
                            re.transform.SetParent(container);
                            re.transform.localScale = Vector3.one;
                            re.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, fileIndex * -95);
                            re.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0, re.transform.GetComponent<RectTransform>().sizeDelta.y);

                            re.caption.text = "Race " + file.raceNumber + " - " + file.raceName;
                            re.replay = file;

                            container.sizeDelta = new Vector2(container.sizeDelta.x, (95) * (fileIndex + 1));
                        }

                        currentMode = mode;
                    }
                    else
                        this.SetMode(currentMode);
                    break;
                case Mode.EventGlobal:

                    if (selectedEvent != null)
                    {
                        for (int fileIndex = 0; fileIndex < selectedEvent.replays.Count; fileIndex ++)
                        {
                            var file = selectedEvent.replays[fileIndex];
                            var re = Instantiate(racePrefab);

                            re.gameObject.SetActive(true);
                            re.transform.SetParent(container);
                            re.transform.localScale = Vector3.one;
                            re.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, fileIndex * -95);
                            re.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(0, re.transform.GetComponent<RectTransform>().sizeDelta.y);

                            re.caption.text = "Race " + file.raceNumber +" - "+file.raceName;
                            re.replay   = file;

                            container.sizeDelta = new Vector2(container.sizeDelta.x, (95) * (fileIndex + 1));
                        }

                        currentMode = mode;
                    }
                    else
                        this.SetMode(currentMode);
                    break;
            }
        }

        /// <summary>
        /// The selection is stored before SetMode reads it; the global or local month view follows
        /// from whether the current view is TimeGlobal.
        /// </summary>
        public void     SelectEventArchive(UIEventArchiveContainer uec)
        {
            selectedArchive = uec.archive;

            if (currentMode == Mode.TimeGlobal)
                this.SetMode(Mode.MonthGlobal);
            else
                this.SetMode(Mode.MonthLocal);
        }
        /// <summary>
        /// Same pattern as SelectEventArchive; any mode other than MonthGlobal leads to EventLocal.
        /// </summary>
        public void     SelectEvent(UIEventContainer uec)
        {
            selectedEvent = uec.replayEvent;

            if (currentMode == Mode.MonthGlobal)
                this.SetMode(Mode.EventGlobal);
            else
                this.SetMode(Mode.EventLocal);
        }


        /// <summary>
        /// Starts a remote fetch and shows the Download view; FixedUpdate returns to TimeGlobal
        /// once jsonDownloadState is 1.
        /// </summary>
        public void     Refresh()
        {
            ReplayDataManager.INSTANCE.RemoteRetrieve();
            this.SetMode(Mode.Download);
        }

        /// <summary>
        /// Snaps the list back to the top when it is dragged above zero or to within 300 units of
        /// its height, e.g. a 950-high list resets beyond 650. A list under 300 high gives a
        /// negative limit, so any offset of zero or more resets and the list stays at the top.
        /// </summary>
        public void Update()
        {
            if (container.anchoredPosition.y < 0)
            {
                container.anchoredPosition = Vector2.zero;
                scrollRect.horizontalScrollbar.value = 0f;
            }

            if (container.anchoredPosition.y > container.sizeDelta.y - 300)
            {
                container.anchoredPosition = Vector2.zero;
                scrollRect.horizontalScrollbar.value = 0f;
            }
        }
    }
}
