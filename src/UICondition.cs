/*
 * Gives static access to one set of venue, track and race text fields. Start registers the
 * instance and blanks the fields, so Reset and Set work only after some UICondition has started.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICondition : MonoBehaviour {
	private static UICondition _instance;

	public Text venue;
	public Text track;
	public Text race;

	public void Start() {
		_instance = this;
		Reset();
	}

	public static void Reset() {
		_instance.venue.text = string.Empty;
		_instance.track.text = string.Empty;
		_instance.race.text = string.Empty;
	}

	public static void Set(string venueinfo, string trackcondition, string raceinfo) {
		_instance.race.text = raceinfo;
		_instance.track.text = trackcondition;
		_instance.venue.text = venueinfo;
	}
}
