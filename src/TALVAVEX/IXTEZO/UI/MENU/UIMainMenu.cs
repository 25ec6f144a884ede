/*
 * Drives the main menu screen: button handlers swap which panels are active (main buttons, about,
 * help, replay browser) and keep the back and home buttons visible whenever a sub-panel is open.
 * Navigation inside the replay browser is handed to UIReplayManager, whose static mode and
 * selections let Start reopen the browser where it was left when preserveState is set. Update runs
 * each frame to play the timed logo intro, to show a loading overlay with a percentage while
 * ConnectionManager.replay is true, and otherwise to refresh the clock and pick the caption from
 * whichever panel or replay mode is showing.
 */
using TALVAVEX.Default;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI.MENU
{
    public class UIMainMenu : MonoBehaviour
    {
        public static UIMainMenu INSTANCE;

        public RectTransform homeButton;
        public RectTransform backButton;
        public RawImage     punterLogo;

        /// <summary>
        /// Static, so it outlives this component; Update clears it after the intro and nothing here
        /// sets it back, so later menu loads in the same run skip the logo.
        /// </summary>
        public static bool DISPLAY_PUNTER_LOGO = true;
        /// <summary>
        /// Objects hidden while the logo is up and switched on when it ends; null entries are
        /// skipped when hiding, and errors are swallowed when showing.
        /// </summary>
        public RectTransform[]  punterClear;
        /// <summary>
        /// Set in Start; the logo timing in Update counts from this moment.
        /// </summary>
        public System.DateTime  punterStart;

        public UIReplayManager  replayManager;

        public RectTransform mainButtons;
        public Text caption;

        public RectTransform about;
        public RectTransform help;
        

        public UnityEngine.UI.Text clock;

        public Image hourglass;

        /// <summary>
        /// Steps back one level. Outside the replay browser it closes about and help and shows the
        /// main buttons; inside, replayManager steps back first and the browser is left only when
        /// that reaches Disabled, e.g. TimeGlobal goes straight out while MonthGlobal only returns
        /// to TimeGlobal.
        /// </summary>
        public void Back()
        {
            if (!replayManager.gameObject.activeSelf)
            {
                about.gameObject.SetActive(false);
                help.gameObject.SetActive(false);
                mainButtons.gameObject.SetActive(true);
                backButton.gameObject.SetActive(false);
                homeButton.gameObject.SetActive(false);
            }
            else
            {
                replayManager.Back();

                if (UIReplayManager.currentMode == UIReplayManager.Mode.Disabled)
                {
                    replayManager.gameObject.SetActive(false);
                    mainButtons.gameObject.SetActive(true);
                    backButton.gameObject.SetActive(false);
                    homeButton.gameObject.SetActive(false);
                }

            }
        }

        public void OnReplaysGlobalClick()
        {
            // The background refresh is started before a mode is chosen so that jsonDownloadState
            // can advance.
            ReplayDataManager.INSTANCE.StartUpdateThread();

            
            replayManager.gameObject.SetActive(true);

            // A state of 1 means the list is ready to show; otherwise the Download view appears
            // and UIReplayManager.FixedUpdate switches to TimeGlobal once the state reaches 1.
            if (ReplayDataManager.INSTANCE.jsonDownloadState == 1f)
                replayManager.SetMode(UIReplayManager.Mode.TimeGlobal);
            else
                replayManager.SetMode(UIReplayManager.Mode.Download);


            mainButtons.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
        }

        public void OnReplaysLocalClick()
        {
            replayManager.gameObject.SetActive(true);
            replayManager.SetMode(UIReplayManager.Mode.TimeLocal);

            mainButtons.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
        }

        public void OnAboutClick()
        {
            about.gameObject.SetActive(true);
            mainButtons.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
        }

        public void OnHelpClick()
        {
            // Resets to the home layout first so the replay browser and about panel close before
            // help opens.
            OnHomeClick();
            help.gameObject.SetActive(true);
            mainButtons.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
        }

        public void OnHomeClick()
        {
            // Setting Disabled also clears the static archive and event selections.
            replayManager.SetMode(UIReplayManager.Mode.Disabled);

            replayManager.gameObject.SetActive(false);
            help.gameObject.SetActive(false);
            about.gameObject.SetActive(false);
            mainButtons.gameObject.SetActive(true);
            backButton.gameObject.SetActive(false);
            homeButton.gameObject.SetActive(false);
        }

        public void     OnMobileClick()
        {
            Application.OpenURL("http://www.replays.example");
        }

        /// <summary>
        /// Restores the replay browser in its saved mode when preserveState is set; otherwise it
        /// starts from the main buttons with no selection.
        /// </summary>
        public void Start()
        {
            this.punterStart = System.DateTime.Now;

            UIMainMenu.INSTANCE = this;

            if (!UIReplayManager.preserveState)
            {
                UIReplayManager.selectedArchive = null;
                UIReplayManager.selectedEvent = null;

                backButton.gameObject.SetActive(false);
                homeButton.gameObject.SetActive(false);
            }
            else
            {
                replayManager.gameObject.SetActive(true);

                mainButtons.gameObject.SetActive(false);
                backButton.gameObject.SetActive(true);
                homeButton.gameObject.SetActive(true);

                replayManager.SetMode(UIReplayManager.currentMode);
            }

            // Cleared so the saved state is restored for this start only; a later start needs it
            // set again.
            UIReplayManager.preserveState = false;

            if (DataManager.manager != null)
            {
                // Resets the replay flag so the loading overlay in Update is not shown on the
                // menu.
                DataManager.manager.GetComponent<ConnectionManager>().replay = false;
            }
        }

        public Image loadingHourglass;
        public Text loadingText;
        /// <summary>
        /// Panels hidden while a replay file loads.
        /// </summary>
        public RectTransform[] disableOnLoad;
        public void Update()
        {
            if (DISPLAY_PUNTER_LOGO)
            {
                this.punterLogo.gameObject.SetActive(true);

                // The logo stays for two seconds from punterStart: it holds for the first second
                // and fades during the second.
                if (this.punterStart.AddSeconds(2) < System.DateTime.Now)
                {
                    DISPLAY_PUNTER_LOGO = false;
                    this.punterLogo.gameObject.SetActive(false);

                    foreach (RectTransform rt in punterClear)
                    {
                        try
                        {
                            {
                                rt.gameObject.SetActive(true);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    foreach (RectTransform rt in punterClear)
                    {
                        if (rt != null)
                        {
                            rt.gameObject.SetActive(false);
                        }
                    }
                    
                    // After one second the alpha falls by deltaTime each frame, so a fully opaque
                    // logo reaches zero about one second later, e.g. 60 frames of 1/60 s each.
                    if (this.punterStart.AddSeconds(1) < System.DateTime.Now)
                        this.punterLogo.color += new Color(0, 0, 0, -Time.deltaTime * (1f/1f));
                }
            }

            // The replay flag is set by UIRaceContainer.Download when an already downloaded file
            // is opened.
            if (DataManager.manager != null && DataManager.manager.GetComponent<ConnectionManager>().replay)
            {
                foreach (RectTransform rt in disableOnLoad)
                {
                    try
                    { 
                        rt.gameObject.SetActive(false);
                    }
                    catch
                    {

                    }
                }
                    
                this.loadingHourglass.gameObject.SetActive(true);
                this.loadingText.gameObject.SetActive(true);
                // loaded is scaled by 100 and shown with format ###, e.g. 0.42 shows 42%; a value
                // of 0 formats as an empty string, leaving just %.
                this.loadingText.text = (UnityEngine.Object.FindObjectOfType<ConnectionManager>().file.loaded * 100).ToString("###") + "%";
            }
            else
            {
                this.clock.text = "" + System.DateTime.Now.Hour.ToString("00") + ":" + System.DateTime.Now.Minute.ToString("00");

                // Later checks override earlier ones: first the default, then about, help and
                // Download, then the replay mode switch, which wins whenever the browser is open;
                // modes without a case keep the earlier text.
                this.caption.text = "Menu Screen";

                if (about.gameObject.activeSelf)
                    this.caption.text = "";
                if (help.gameObject.activeSelf)
                    this.caption.text = "Help";

                if (UIReplayManager.currentMode == UIReplayManager.Mode.Download)
                    this.caption.text = "Updating";

                if (replayManager.gameObject.activeSelf)
                {
                    switch (UIReplayManager.currentMode)
                    {
                        case UIReplayManager.Mode.Download:
                            this.caption.text = "Updating";
                            break;
                        case UIReplayManager.Mode.TimeLocal:
                        case UIReplayManager.Mode.TimeGlobal:
                            this.caption.text = "Calendar";
                            break;
                        case UIReplayManager.Mode.MonthLocal:
                        case UIReplayManager.Mode.MonthGlobal:
                            this.caption.text = "Race Dates";
                            break;
                        case UIReplayManager.Mode.EventGlobal:
                            this.caption.text = "Download Past Races";
                            break;
                        case UIReplayManager.Mode.EventLocal:
                            this.caption.text = "Replay Past Races";
                            break;
                        case UIReplayManager.Mode.DetailLocal:
                            this.caption.text = "";
                            break;
                    }
                }
            }

            // Shown whenever ReplayDataManager reports a refresh in progress, in both branches
            // above.
            this.hourglass.gameObject.SetActive(ReplayDataManager.INSTANCE.refreshing);
        }
    }
}
