/*
 * Builds the menu scene's objects in code and wires their fields and click handlers by method
 * name. Build makes a root canvas and fills it in this order: the condition panel, UIMainMenu with
 * its top bar and drop menu, the main button row, the About and Help panels and the replay
 * browser. Last comes the object that holds the data and connection components. Browser fills the
 * replay browser with its row templates and controls, and Finish builds the finish table, which
 * the race scene reuses. Each builder hides its templates and panels as its last step.
 */
using Cymevik.Utility;
using TALVAVEX.Connection;
using TALVAVEX.Default;
using TALVAVEX.IXTEZO.UI;
using TALVAVEX.IXTEZO.UI.MENU;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // Welcome2, the menu: the touch controller, the menu UI with the replay browser, and the data
    // manager object. The touch controller and the data manager object keep across scenes.
    static class Menu
    {
        /// <summary>
        /// serverUrl is passed only to ReplayDataManager; the rest of the layout is fixed.
        /// </summary>
        public static void Build(string serverUrl)
        {
            new GameObject("TouchController").AddComponent<TouchController>();
            // A null parent makes the canvas a root, and every menu rect hangs from it, so
            // Commands reaches them by walking down from it.
            var canvas = Ui.Rect(null, "Canvas", 0, 0, 1280, 720);
            // UICondition starts before UIMainMenu, whose Start may set the replay browser's mode.
            var condition = Ui.Add<UICondition>(canvas, "Condition", 0, 250, 1000);
            // The venue, track and race texts sit in one row, at x -300, 0 and 300 inside the
            // condition panel.
            condition.venue = Ui.Text(condition.transform, "Venue", -300, 0, "", 300);
            condition.track = Ui.Text(condition.transform, "Track", 0, 0, "", 300);
            condition.race = Ui.Text(condition.transform, "Race", 300, 0, "", 300);
            var menu = Ui.Add<UIMainMenu>(canvas, "Menu Screen", 0, 0, 1280, 720);

            // In Commands' screen order, Top (y 330) comes before every other canvas child. While
            // the drop panel is shown, "click Replays Global" hits its button and "click Replays
            // Global 2" hits the one in the main row.
            var top = Ui.Rect(canvas, "Top", 0, 330, 1280, 60);
            var menuButton = Ui.Button(top, "Menu", -600, 0);
            var drop = menuButton.gameObject.AddComponent<UIDropMenu>();
            // The menu button's click calls drop.OnClick, bound by name. The buttons in the panel
            // bind drop's handlers through Ui.Button's last two arguments.
            menuButton.onClick.AddPersistentListener(drop, "OnClick");
            // The drop panel hangs 150 below the top bar; its four buttons are 40 apart, from y 60
            // down to -60.
            drop.panel = Ui.Rect(top, "Drop", -540, -150, 200, 170);
            Ui.Button(drop.panel, "About", 0, 60, drop, "OnAboutClick");
            Ui.Button(drop.panel, "Mobile", 0, 20, drop, "OnMobileClick");
            Ui.Button(drop.panel, "Replays Global", 0, -20, drop, "OnReplayGlobalClick");
            Ui.Button(drop.panel, "Replays Local", 0, -60, drop, "OnReplayLocalClick");
            // The explicit casts throw if a button's transform is not a RectTransform.
            menu.backButton = (RectTransform)Ui.Button(top, "Back", -480, 0, menu, "Back").transform;
            menu.homeButton = (RectTransform)Ui.Button(top, "Home", -400, 0, menu, "OnHomeClick").transform;
            menu.caption = Ui.Text(top, "Caption", 0, 0, "", 400);
            // Both hourglass images carry UIRotating: one in the top bar next to the caption, one
            // above the loading text.
            menu.hourglass = Ui.Add<Image>(top, "Hourglass", 480, 0);
            menu.hourglass.gameObject.AddComponent<UIRotating>();
            menu.clock = Ui.Text(top, "Clock", 560, 0);

            menu.punterLogo = Ui.Add<RawImage>(canvas, "Logo", 0, 0, 400, 200);
            menu.loadingHourglass = Ui.Add<Image>(canvas, "Loading", 0, 60);
            menu.loadingHourglass.gameObject.AddComponent<UIRotating>();
            menu.loadingText = Ui.Text(canvas, "Loading Text", 0, 0);

            // Five buttons 200 apart, from x -400 to 400; they share one y, so Commands orders
            // them left to right.
            menu.mainButtons = Ui.Rect(canvas, "Main", 0, 0, 1000, 60);
            Ui.Button(menu.mainButtons, "Replays Global", -400, 0, menu, "OnReplaysGlobalClick");
            Ui.Button(menu.mainButtons, "Replays Local", -200, 0, menu, "OnReplaysLocalClick");
            Ui.Button(menu.mainButtons, "About", 0, 0, menu, "OnAboutClick");
            Ui.Button(menu.mainButtons, "Help", 200, 0, menu, "OnHelpClick");
            Ui.Button(menu.mainButtons, "Mobile", 400, 0, menu, "OnMobileClick");
            menu.about = Ui.Rect(canvas, "About", 0, 0, 800, 400);
            Ui.Text(menu.about, "Text", 0, 0, "Program replays horse races: replays on this device, the replay archive and the live feed.", 800);
            menu.help = Ui.Rect(canvas, "Help", 0, 0, 800, 400);
            Ui.Text(menu.help, "Text", 0, 0, "Replays Local: races on this device, by month, date and race. Replays Global: races to download from the archive.", 800);

            // The browser is handed to the menu and then filled by Browser before the data object
            // is made.
            var rm = Ui.Add<UIReplayManager>(canvas, "Replays", 0, -20, 1100, 560);
            menu.replayManager = rm;
            Browser(rm);

            // After the menu UI: UIMainMenu.Update reads the replay file that ConnectionManager.Update
            // drops in the frame it loads the venue scene.
            var dm = new GameObject("DataManager");
            var data = dm.AddComponent<DataManager>();
            // The data, connection, race connection and replay components share one object. The
            // connection reaches the data through HRData, and HorseRaceConnection holds the
            // connection as connector.
            var connection = dm.AddComponent<ConnectionManager>();
            connection.HRData = data;
            dm.AddComponent<HorseRaceConnection>().connector = connection;
            dm.AddComponent<ReplayDataManager>().serverUrl = serverUrl;

            menu.punterClear = new[] { top, menu.mainButtons };
            // The browser's transform is cast to RectTransform to fit the array; the cast throws
            // if it is not one.
            menu.disableOnLoad = new[] { top, menu.mainButtons, menu.about, menu.help, (RectTransform)rm.transform };
            // The drop panel, both loading parts, About, Help and the browser start hidden; the
            // top bar, the main row, the condition texts and the logo stay shown.
            Ui.Hide(drop.panel, menu.loadingHourglass, menu.loadingText, menu.about, menu.help, rm);
        }

        // The replay browser: a list whose first four children are the row prefabs, the refresh
        // button, the download indicator, the time manager and the finish screen.
        static void Browser(UIReplayManager rm)
        {
            rm.scrollRect = Ui.Scroll(rm.transform, "Scroll View", 0, 0, 1000, 400);
            // The container is the scroll view's content, so the row templates built in it, and
            // the rows added to it later, scroll together.
            rm.container = rm.scrollRect.content;

            var archive = Ui.Add<UIEventArchiveContainer>(rm.container, "Archive", 0, 0, 1000, 90);
            // A month label's click calls rm.SelectEventArchive with its archive row as the
            // argument; the date label below calls SelectEvent with the event row in the same way.
            archive.caption = Ui.Label(archive.transform, "Month", 0, 0, "", rm, "SelectEventArchive", archive);
            var evt = Ui.Add<UIEventContainer>(rm.container, "Event", 0, 0, 1000, 90);
            evt.caption = Ui.Label(evt.transform, "Date", 0, 0, "", rm, "SelectEvent", evt);

            var race = Ui.Add<UIRaceContainer>(rm.container, "Race", 0, 0, 1000, 90);
            race.caption = Ui.Text(race.transform, "Caption", -250, 0, "", 400);
            // A race row's Download label calls the row's own Download, and the icon beside it
            // carries UIRotating.
            race.downloadButton = Ui.Label(race.transform, "Download", 300, 0, "Download", race, "Download");
            race.downloadIcon = Ui.Add<Image>(race.transform, "Icon", 400, 0);
            race.downloadIcon.gameObject.AddComponent<UIRotating>();

            var local = Ui.Add<UILocalRaceContainer>(rm.container, "Local Race", 0, 0, 1000, 90);
            local.caption = Ui.Text(local.transform, "Caption", -250, 0, "", 400);
            // The three local-race actions are labels at x 100, 220 and 340, each bound to a
            // handler on the row itself.
            local.replayButton = Ui.Label(local.transform, "Replay", 100, 0, "Replay", local, "ReplayCancelClick");
            local.dataButton = Ui.Label(local.transform, "Data", 220, 0, "Data", local, "DataClick");
            // Takes the rect one level above the component the data label returns, cast to
            // RectTransform.
            local.dataButtonRect = (RectTransform)local.dataButton.transform.parent;
            local.deleteButton = Ui.Label(local.transform, "Delete", 340, 0, "Delete", local, "DeleteOkClick");

            rm.archivePrefab = archive;
            rm.eventPrefab = evt;
            rm.racePrefab = race;
            rm.localRacePrefab = local;

            // Only the GameObject is kept, so it is hidden at the end with SetActive rather than
            // with Ui.Hide.
            rm.refreshButton = Ui.Button(rm.transform, "Refresh", 450, 250, rm, "Refresh").gameObject;

            var indicator = Ui.Add<UIDownloadIndicator>(rm.transform, "Download Indicator", 0, 0, 600, 40);
            // The background image sits on the indicator's own object, and the Bar child covers
            // the same 600 by 40 area.
            indicator.background = indicator.gameObject.AddComponent<Image>();
            indicator.indicator = Ui.Add<Image>(indicator.transform, "Bar", 0, 0, 600, 40);
            indicator.percentage = Ui.Text(indicator.transform, "Percentage", 0, 0);
            rm.indicator = indicator;

            var time = Ui.Add<UITimeManager>(rm.transform, "Time", 0, -250, 1000);
            time.dateText = Ui.Text(time.transform, "Date", -200, 0, "", 400);
            Ui.Button(time.transform, "Week Back", 150, 0, time, "OnWeekBackClick");
            Ui.Button(time.transform, "Month Back", 300, 0, time, "OnMonthBackClick");
            rm.timeManager = time;

            // The same finish table the race scene builds, made here as a child of the browser.
            rm.finishList = Finish(rm.transform);
            Ui.Hide(archive, evt, race, local, race.downloadIcon, indicator, rm.finishList);
            rm.refreshButton.SetActive(false);
        }

        // The finish table (also the race scene's): a header of segment captions, one row per
        // horse with its own strip of segment cells, and the Intermediate/Section switch.
        public static FinishList Finish(Transform parent)
        {
            var f = Ui.Add<FinishList>(parent, "Finish", 0, 0, 1100, 450);
            // One text holds every fixed column, in the same left-to-right order as the row cells
            // at x -520 to -20.
            Ui.Text(f.transform, "Head", -300, 200, "Rank | No | Horse | Barrier | Top km/h | Fastest | Last 600 | Distance", 500);
            var seg = Ui.Add<SegmentScroll>(f.transform, "Segments", 300, 200, 400, 40);
            seg.scrollRect = Ui.Scroll(seg.transform, "View", 0, 0, 400, 40);
            seg.content = seg.scrollRect.content;
            seg.prefab = Ui.Text(seg.content, "Segment", 0, -10);
            // Moving the header strip's horizontal scrollbar calls seg.SliderValueChange, with
            // that scrollbar as the argument.
            seg.scrollRect.horizontalScrollbar.onValueChanged.AddPersistentListener(seg, "SliderValueChange", seg.scrollRect.horizontalScrollbar);
            f.segmentScroll = seg;

            f.horsesScrollView = Ui.Scroll(f.transform, "Horses", 0, -10, 1100, 360);
            f.content = f.horsesScrollView.content;
            // The row template holds the fixed cells first, then its own segment strip.
            var row = Ui.Add<SegmentHorse>(f.content, "Row", 0, 0, 1100, 25);
            row.highlight = Ui.Add<RawImage>(row.transform, "Highlight", 0, 0, 1100, 25);
            row.rank = Ui.Text(row.transform, "Rank", -520, 0, "", 40);
            row.tab = Ui.Text(row.transform, "Tab", -480, 0, "", 40);
            row.horse = Ui.Text(row.transform, "Horse", -380, 0, "", 160);
            row.barrier = Ui.Text(row.transform, "Barrier", -280, 0, "", 40);
            row.topspeed = Ui.Text(row.transform, "Top Speed", -230, 0, "", 60);
            row.fastest = Ui.Text(row.transform, "Fastest", -160, 0, "", 70);
            row.last600 = Ui.Text(row.transform, "Last 600", -90, 0, "", 70);
            row.distance = Ui.Text(row.transform, "Distance", -20, 0, "", 70);
            // One pixel lower, so the strip prints on its own line below the row.
            row.scrollRect = Ui.Scroll(row.transform, "Strip", 300, -1, 400, 25);
            row.content = row.scrollRect.content;
            row.prefab = Ui.Text(row.content, "Cell", 0, 0);
            f.prefab = row;

            // Both labels call f.SetState, passing the mode cast to int: Intermediate from the
            // left label, Section from the right.
            f.interClick = Ui.Label(f.transform, "Intermediate", -100, -210, "Intermediate", f, "SetState", (int)FinishList.Mode.Intermediate);
            f.sectionClick = Ui.Label(f.transform, "Section", 100, -210, "Section", f, "SetState", (int)FinishList.Mode.Section);
            // The segment template, the cell template and the row template all start hidden.
            Ui.Hide(seg.prefab, row.prefab, row);
            return f;
        }
    }
}
