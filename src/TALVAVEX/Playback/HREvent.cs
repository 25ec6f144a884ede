using System.Collections.Generic;

namespace TALVAVEX.Playback
{
    /// <summary>
    /// Race container for one meeting. Building one with a live connection also requests all races
    /// and the venue.
    /// </summary>
    public class HREvent
    {
        public HREvent(Playback.EventInfo eventInfo)
        {
            races = new List<HRRace>();
            info = eventInfo;

            if (Default.DataManager.connection != null)
            {
                //prep for live data
                Default.DataManager.connection.SendRequest(HRParser.RequestAllRace());
                Default.DataManager.connection.SendRequest(HRParser.RequestVenue());
            }
        }
        /// <summary>
        /// Accepts only races listed in info.raceIDs. raceIndex is the race's place in that list,
        /// counting from 1: the third id gives 3. A race already present has its info replaced.
        /// </summary>
        public void AddRace(RaceInfo raceInfo)
        {
            int raceIndex = 0;

            bool containsRace = false;
            foreach (var id in info.raceIDs)
            {
                raceIndex++;
                if (id == raceInfo.id)
                {
                    containsRace = true;

                    break;
                }
            }
            if (!containsRace)
            {
                return;
            }

            foreach (var race in races)
            {
                if (race.info.id == raceInfo.id)
                {
                    race.info = raceInfo;
                    return;
                }
            }

            HRRace newRace = new HRRace(raceInfo);
            newRace.raceIndex = raceIndex;
            races.Add(newRace);



        }
        public EventInfo info;
        public List<HRRace> races;
        public VenueInfo venue;
    }
}
