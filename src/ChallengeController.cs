using UnityEngine;
using System;

public class ChallengeController
{
	public delegate void ChallengeCompletedDuringSessionHandler (Challenge iChallenge);

	public event ChallengeCompletedDuringSessionHandler ChallengeCompletedDuringSession;

	const int NumberOfChallenges = 3;

	public Challenge[] activeChallenges { 
		get { return ProfileManager.profile.challenges; }
		private set { ProfileManager.profile.challenges = value; }
	}

	public ChallengeController ()
	{

	}

	/// <summary>
	/// Requests checks for all active challenges which are not completed yeat using all ComplitionCheckType.DuringSesion.
	/// Invokes ChallengeCompletedDuringSession if any task was completed during session.
	/// </summary>
	/// <param name="iSessionStats">I session stats.</param>
	public void CheckCompletionDurringSession(SessionStats iSessionStats) {
		// Entries already completed are skipped, so the event fires once per challenge even if
		// this runs every frame.
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.completed == false) {
				var completed = challenge.CheckCompletion(iSessionStats, Challenge.ComplitionCheckType.DuringSession);

				if (completed && ChallengeCompletedDuringSession != null) {
					ChallengeCompletedDuringSession(challenge); 
				}
			}
		}
	}

	/// <summary>
	/// Requests checks for all active challenges which are not completed yeat using all ComplitionCheckType.SesionEnd.
	/// </summary>
	/// <param name="iSessionStats">I session stats.</param>
	public void CheckCompletionOnSessionEnd(SessionStats iSessionStats) {
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.completed == false) {
				challenge.CheckCompletion(iSessionStats, Challenge.ComplitionCheckType.OnSessionEnd);
			}
		}
	}


	/// <summary>
	/// Checks if there are active challenges assigned and assigns new if there are no
	/// </summary>
	/// <returns></returns>
	public bool ValidateChallenges() {
		// Callers can use the result to decide whether the profile needs saving.
		bool changesMade = false;

		if (this.activeChallenges == null) {
			this.activeChallenges = new Challenge[NumberOfChallenges];
			for (int i = 0; i < NumberOfChallenges; i++) {
				this.activeChallenges [i] = CreateRandomChallenge ();
			}
			changesMade = true;
		}

		// Array.Resize works on the profile field directly, since a property cannot be passed by
		// ref; growing leaves null slots that the next loop fills, and shrinking drops the extra
		// challenges.
		if (this.activeChallenges.Length != NumberOfChallenges) {
			Array.Resize (ref ProfileManager.profile.challenges, NumberOfChallenges);
			changesMade = true;
		}

		for (int i = 0; i < NumberOfChallenges; i++) {
			if (this.activeChallenges [i] == null) {
				this.activeChallenges [i] = CreateRandomChallenge ();
				changesMade = true;
			}
		}

		return changesMade;
	}

	/// <summary>
	/// Checks challenges if they were completed, then assigns new challenges in their place
	/// </summary>
	public void ProcessCompletedChallenges ()
	{
		// Runs over the array's actual length, so it assumes ValidateChallenges has already made
		// every slot non-null.
		for (int i = 0; i < activeChallenges.Length; i++) {
			if (activeChallenges [i].completed) {
				// One key is granted for each completed slot, so finishing two challenges at once
				// gives two keys.
				activeChallenges [i] = CreateRandomChallenge();
				RewardKey();
			}
		}
	}


	/// <summary>
	/// Checks challenges if they should save their progression, then saves their session values
	/// </summary>
	public void SaveChallengesProgression() {
		// Only cumulative challenges keep progress between runs; per-run ones always restart from
		// the run's stats.
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.isShouldSaveAccumulatedValue) challenge.SaveSessionValues();
		}
	}

	/// <summary>
	/// Creates a challenge of random type with random target between predefined values. 
	/// </summary>
	/// <returns>The random challenge of any type.</returns>
	Challenge CreateRandomChallenge ()
	{
		// Random.Range with int bounds excludes the maximum, so 0..5 covers all six cases and the
		// null return is never reached.
		int rnd = UnityEngine.Random.Range (0, 6);

		switch (rnd) {
		case 0:
			// 3..5 times 100 gives 300, 400 or 500 coins.
			return new CollectCoinsInARunChallenge(UnityEngine.Random.Range(3, 6) * 100);
		case 1:
			// 3..4 times 500 gives 1500 or 2000 coins.
			return new CollectCoinsChallenge(UnityEngine.Random.Range(3, 5) * 500);
		case 2:
			// 5..9 times 500 gives 2500 to 4500.
			return new RunDistanceChallenge(UnityEngine.Random.Range(5, 10) * 500);
		case 3:
			// 5..19 times 100 gives 500 to 1900.
			return new RunDistanceInARunChallenge(UnityEngine.Random.Range(5, 20) * 100);
		case 4:
			return new DestroyObstacels(UnityEngine.Random.Range(30, 50));
		case 5:
			return new DestroyObstacelsInARun(UnityEngine.Random.Range(8, 15));
		}

		return null;
	}


	void RewardKey() {
		ProfileManager.profile.keys++;
		AnalyticsManager.RecordResource (AnalyticsManager.FlowType.Source, Resource.Keys, 1, "Challenge", "Completion");
	}

	/// <summary>
	/// Replacement gives no key, and the profile is saved at once; an index outside 0..2 throws.
	/// </summary>
	public void SkipChallenge(int iIndex) {	
		activeChallenges[iIndex] = CreateRandomChallenge();
		ProfileManager.SaveActiveProfile();
	}
}
