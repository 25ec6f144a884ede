/*
 * Backs one row of a downloadable race. Its button either starts fetching the replay file through
 * ReplayDataManager or, once the file is on hand, raises ConnectionManager.replay and loads it,
 * which UIMainMenu shows as a loading overlay. Update polls the ReplayFile each frame to set the
 * button text and spinner.
 */
using TALVAVEX.Default;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI.MENU
{
    public class UIRaceContainer : MonoBehaviour
    {
        public Text caption;
        public Text downloadButton;
        public Image downloadIcon;
        public ReplayFile replay;

        /// <summary>
        /// True from the download request until the file reports downloaded or missing; while true
        /// the spinner shows.
        /// </summary>
        public bool downloading;

        public void Download()
        {
            if (replay != null && !replay.remoteFileMissing)
            {
                if (!replay.downloaded)
                {
                    this.replay.Download(ReplayDataManager.INSTANCE);
                    this.downloading = true;
                }
                else
                {
                    DataManager.manager.GetComponent<ConnectionManager>().replay = true;
                    DataManager.manager.GetComponent<ConnectionManager>().LoadFile(replay.fileName);
                }
            }
        }

        public void Update()
        {
            if (replay != null)
            {
                if (replay.downloaded)
                {
                    downloading = false;
                    this.downloadButton.text = "View";
                    this.downloadIcon.gameObject.SetActive(false);
                }
                else if (downloading)
                {
                    this.downloadIcon.gameObject.SetActive(true);
                    this.downloadButton.text = "";
                }
                else
                {
                    this.downloadButton.text = "Download";
                }

                // Checked last so that a missing remote file overrides any text set above and
                // clears downloaded.
                if (replay.remoteFileMissing)
                {
                    this.downloadButton.text = "<color=red>File Missing</color>";
                    this.downloading = false;
                    this.replay.downloaded = false;
                    this.downloadIcon.gameObject.SetActive(false);
                }
            }
        }
    }
}
