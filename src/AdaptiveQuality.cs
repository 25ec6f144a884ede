/*
 * Keeps the frame rate near targetFrameRate by measuring frames per second over windows of at
 * least adoptionTime seconds, then either raising the QualitySettings level or moving the scaling
 * of a DynamicResolution component. Start records the level in use as the ceiling and drops to
 * level 0, so quality only climbs from there, while resolution scaling takes both rises and falls.
 * After every adjustment a wait timer pauses measuring for waitTimeAfterAdjustment seconds.
 */
using UnityEngine;
using System.Collections.Generic;
public class AdaptiveQuality : MonoBehaviour {

	public float minimumScalingLimit = 0.5f;
	public float maximumScalingLimit = 2.0f;
	
	public float initialScaling = 1.0f;
	public float scalingStep = 0.1f;
	
	public float targetWidth = 1280;
	public float targetHeight = 720;
	
	public DynamicResolution dynamicResolutionTarget;
	
	/// <summary>
	/// Counts down in unscaled seconds; measuring resumes only once it reaches zero.
	/// </summary>
	protected float waitTimerAfterAdjustment = 0.0f;
	/// <summary>
	/// Unscaled timestamps of the frames in the current measuring window.
	/// </summary>
	private List<float> times = new List<float>();
	
	public float adoptionTime = 1.0f;
	
	public float targetFrameRate = 30.0f;
	public float frameRateTolerance = 2.0f;
	
	public float waitTimeAfterAdjustment = 0.25f;
	

	
	private int maximumQuality;
	private GUIText debugOutput;
	
	void Start() {
		
		// Configure initial scaling.
		
		if(dynamicResolutionTarget != null) {
			dynamicResolutionTarget.scaling = initialScaling;
		}
		
		// Configure initial quality.
		
		maximumQuality = QualitySettings.GetQualityLevel();
		
		// Passing true also applies the expensive changes of the level, such as anti-aliasing.
		QualitySettings.SetQualityLevel(0, true);
	}
	void Update() {
		
		// Update wait timer.
		
		waitTimerAfterAdjustment -= Time.unscaledDeltaTime;
		
		// Manage QualitySettings and resolution.
		
		if(waitTimerAfterAdjustment <= 0.0f) {
			float framesPerSecond = 0.0f;
			
			waitTimerAfterAdjustment = 0.0f;
			
			times.Add(Time.unscaledTime);
			
			if(times.Count > 1) {
				float previousDelta;
				float delta = times[times.Count - 1] - times[0];
				
				// Drops the oldest timestamps while the span from the second oldest to the newest
				// still reaches adoptionTime, leaving the shortest window of at least
				// adoptionTime; when the loop ends previousDelta holds that window's span.
				do {
					previousDelta = delta;
					
					if(times.Count > 1) delta = times[times.Count - 1] - times[1]; else delta = 0;
					
					if(delta >= adoptionTime) {
						times.RemoveAt(0);
					}
				} while(times.Count > 1 && delta >= adoptionTime);
				
				if(previousDelta >= adoptionTime) {
					// Example: 31 timestamps (30 frames) over 1.02 s gives about 29.4 fps.
					framesPerSecond = (times.Count - 1) / previousDelta;
					
					times.Clear();
				}
			}
			
			if(framesPerSecond > 0.0f) {
				int quality = QualitySettings.GetQualityLevel();
				
				// Quality may rise only below the starting level and once resolution can do no
				// more: there is no target, the target already meets targetWidth x targetHeight,
				// or its scaling is at its own maximum.
				if(quality < maximumQuality && (dynamicResolutionTarget == null || ((dynamicResolutionTarget.Width >= targetWidth && dynamicResolutionTarget.Height >= targetHeight) || dynamicResolutionTarget.scaling >= dynamicResolutionTarget.MaximumScaling))) {
					
					// Increase quality.
					
					if(framesPerSecond > targetFrameRate + frameRateTolerance) {
						QualitySettings.IncreaseLevel(true);
						
						waitTimerAfterAdjustment = waitTimeAfterAdjustment;
					}
				} else {
					
					// Decrease scaling.
					
					if(dynamicResolutionTarget != null) {
						
						// With the defaults scaling drops below 28 fps, rises above 32 and stays
						// put in between.
						if(framesPerSecond < targetFrameRate - frameRateTolerance) {
							dynamicResolutionTarget.scaling -= scalingStep;
							
							waitTimerAfterAdjustment = waitTimeAfterAdjustment;
						} else if(framesPerSecond > targetFrameRate + frameRateTolerance) { // Increase scaling.
							dynamicResolutionTarget.scaling += scalingStep;
							
							waitTimerAfterAdjustment = waitTimeAfterAdjustment;
						}
						
						// Keeps scaling within the inspector limits; DynamicResolution.Update
						// further caps it at MaximumScaling.
						dynamicResolutionTarget.scaling = Mathf.Min(Mathf.Max(dynamicResolutionTarget.scaling, minimumScalingLimit), maximumScalingLimit);
					}
				}
			}
		}
	}
}
