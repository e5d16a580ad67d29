/*
 * Single-run coin challenge: progress is only this session's coin count and is never saved, so
 * each session starts from zero.
 */
using UnityEngine;

public class CollectCoinsInARunChallenge : Challenge
{
	public CollectCoinsInARunChallenge() {
		
	}
	
	public CollectCoinsInARunChallenge(int iTargetCoinValue) {
		this.targetValue = iTargetCoinValue;
	}
	
	public override string descriptionKey {
		get {
			return "Challenge_CollectCoinsInARun";
		}
	}
	
	public override bool isShouldSaveAccumulatedValue {
		get {
			return false;
		}
	}
	
	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType) {
		// Progress is replaced, not added to, so 250 coins against a target of 300 stays
		// incomplete.
		this.sessionAccumulatedValue = iSessionStats.coins;

		if (this.sessionAccumulatedValue >= this.targetValue) {
			this.completed = true;
			return true;
		}
		
		return false;
	}
}
