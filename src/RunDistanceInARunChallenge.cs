/*
 * Single-run distance challenge: progress is only this session's distance and is never saved
 * between sessions.
 */
using UnityEngine;

public class RunDistanceInARunChallenge : Challenge
{
	public RunDistanceInARunChallenge ()
	{
		
	}
	
	public RunDistanceInARunChallenge(float iTargetDistanceValue) {
		this.targetValue = iTargetDistanceValue;
	}
	
	public override string descriptionKey {
		get {
			return "Challenge_RunTotalInARun";
		}
	}
	
	public override bool isShouldSaveAccumulatedValue {
		get {
			return false;
		}
	}
	
	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType) {
		// With a target of 1000, a run of 600 followed by a run of 700 leaves it incomplete, since
		// progress is replaced at each check.
		this.sessionAccumulatedValue = iSessionStats.distance;
		if (this.sessionAccumulatedValue >= this.targetValue) {
			this.completed = true;
			return true;
		}
		
		return false;
	}
}
