/*
 * Single-run obstacle challenge: only this session's destroyed-obstacle count counts, and it is
 * not saved, so every session restarts from zero.
 */
using UnityEngine;

public class DestroyObstacelsInARun : Challenge
{
	public DestroyObstacelsInARun() {

	}

	public DestroyObstacelsInARun(int iTargetObstaclesValue) {
		this.targetValue = iTargetObstaclesValue;
	}

	public override string descriptionKey {
		get {
			return "Challenge_DestroyObstaclesInARun";
		}
	}

	public override bool isShouldSaveAccumulatedValue {
		get {
			return false;
		}
	}

	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType) {
		// With a target of 10, destroying 9 in one run and 9 in the next never completes it.
		this.sessionAccumulatedValue = iSessionStats.destroyedObstacles;
		if (this.sessionAccumulatedValue >= this.targetValue) {
			this.completed = true;
			return true;
		}

		return false;
	}
}
