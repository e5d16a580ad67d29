/*
 * Total-distance challenge: progress is the saved distance from earlier sessions plus this
 * session's distance, and it is kept between sessions.
 */
using UnityEngine;

public class RunDistanceChallenge : Challenge
{
	public RunDistanceChallenge ()
	{

	}

	public RunDistanceChallenge(float iTargetDistanceValue) {
		this.targetValue = iTargetDistanceValue;
	}

	public override string descriptionKey {
		get {
			return "Challenge_RunTotal";
		}
	}

	public override bool isShouldSaveAccumulatedValue {
		get {
			return true;
		}
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType) {
		// With 1800 saved, 900 run now and a target of 2500, progress is 2700 and the challenge is
		// completed; nothing here resets completed afterwards.
		this.sessionAccumulatedValue = savedAccumulatedValue + iSessionStats.distance;
		if (this.sessionAccumulatedValue >= this.targetValue) {
			this.completed = true;
			return true;
		}

		return false;
	}
}
