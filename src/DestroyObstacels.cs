/*
 * Total-obstacles challenge: progress is the obstacles destroyed in earlier sessions, as saved,
 * plus this session's count, and the sum is kept between sessions.
 */
using UnityEngine;

public class DestroyObstacels : Challenge
{
	public DestroyObstacels() {
		
	}
	
	public DestroyObstacels(int iTargetObstaclesValue) {
		this.targetValue = iTargetObstaclesValue;
	}
	
	public override string descriptionKey {
		get {
			return "Challenge_DestroyObstacles";
		}
	}
	
	public override bool isShouldSaveAccumulatedValue {
		get {
			return true;
		}
	}
	
	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType) {
		// With 20 saved, 15 destroyed now and a target of 30, progress is 35 and the challenge is
		// completed; the check type is not consulted.
		this.sessionAccumulatedValue = savedAccumulatedValue + iSessionStats.destroyedObstacles;
		if (this.sessionAccumulatedValue >= this.targetValue) {
			this.completed = true;
			return true;
		}
		
		return false;
	}
}
