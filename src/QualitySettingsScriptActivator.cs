using UnityEngine;

/// <summary>
/// Sets the listed scripts' enabled state whenever the computed activation changes; starts at 2 so
/// the first frame always applies.
/// </summary>
public class QualitySettingsScriptActivator : MonoBehaviour
{
	public MonoBehaviour[] scripts;
	
	public int actionBarrier = 1;
	public bool activate = true;
	
	protected int previousActivation = 2;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		int quality = (QualitySettings.GetQualityLevel() >= actionBarrier ? (1) : (0));
		// At or above actionBarrier the scripts are enabled when activate is set, disabled when
		// it is not; below it the other way round.
		int activation = (activate == false ? (1 - quality) : (quality));
		
		if(activation != previousActivation) {
			foreach(MonoBehaviour script in scripts) {
				script.enabled = (activation == 1);
			}
			
			previousActivation = activation;
		}
	}
}
