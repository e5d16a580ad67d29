/*
 * Base for progress-tracked challenges: each subclass's CheckCompletion sets
 * sessionAccumulatedValue and completed, and SaveSessionValues copies the session value into
 * savedAccumulatedValue for later sessions.
 */
using UnityEngine;

public abstract class Challenge
{
	public enum ComplitionCheckType
	{
		OnSessionEnd,
		DuringSession,
		OnCastleUpgrade
	}

	public abstract string descriptionKey { get; }

	public abstract bool isShouldSaveAccumulatedValue { get; }

	public float targetValue;

	public float sessionAccumulatedValue;

	public float savedAccumulatedValue;

	public bool completed;

	public string valueText
	{
		get
		{
			// The value is clamped to the range 0 to the target and then truncated, so 650 against
			// a target of 500 shows "500/500".
			return (int)Mathf.Clamp(sessionAccumulatedValue, 0f, targetValue) + "/" + targetValue;
		}
	}

	public float completion
	{
		get
		{
			return sessionAccumulatedValue / targetValue;
		}
	}

	public abstract bool CheckCompletion (SessionStats iSessionStats, ComplitionCheckType iCheckType);

	public Challenge Copy() {
		return this.MemberwiseClone() as Challenge;
	}

	public void SaveSessionValues() {
		this.savedAccumulatedValue = this.sessionAccumulatedValue;
	}
}
