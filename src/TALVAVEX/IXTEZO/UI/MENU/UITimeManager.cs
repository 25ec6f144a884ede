/*
 * Lets the user move ReplayDataManager's earliest considered date back by a week or a month. Each
 * frame the date is shown as "Back to" followed by the current culture's long date pattern.
 */
using TALVAVEX.Default;
using UnityEngine;
using UnityEngine.UI;

namespace TALVAVEX.IXTEZO.UI.MENU
{
    public class UITimeManager : MonoBehaviour
    {
        System.Threading.Thread thread;
        public Text dateText;

        public void OnWeekBackClick()
        {
            ReplayDataManager.earliestConsideredDate = ReplayDataManager.earliestConsideredDate.AddDays(-7);
        }

        public void OnMonthBackClick()
        {
            ReplayDataManager.earliestConsideredDate = ReplayDataManager.earliestConsideredDate.AddMonths(-1);
        }

        public void Update()
        {
            dateText.text = "Back to " + ReplayDataManager.earliestConsideredDate.ToString("D");
        }
    }
}
