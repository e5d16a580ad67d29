/*
 * Serves audio clips either by name or at random from named groups. Initialize indexes every
 * AudioClip under the Resources folder "Sound/" by clip name, and reads groups from the manifest
 * reader into a dictionary keyed by group name. Until Initialize runs, each getter logs and
 * returns null. Both group getters choose a clip name and then resolve it through GetAudioClip, so
 * a name missing from the clip index also ends in null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SoundDatabase {
	private Dictionary<String, AudioClip> mAudioClipsDictionary;
	private Dictionary<String, AudioGroup> mAudioGroupsDictionary;
	
	private bool mInitialized = false;

	public void Initialize () {
		// Null if no clips load; GetAudioClip then finds no clip.
		this.mAudioClipsDictionary = this.LoadAudioClipsResourcesDict ();

		AudioClipsManifestReader reader = new AudioClipsManifestReader ();
		// If the reader returns null, the group dictionary stays null and every group request logs
		// and returns null.
		AudioGroup[] loadedAudioGroups = reader.ReadAudioGroupFile ();

		if (loadedAudioGroups != null) {
			// ToDictionary throws when two groups share a name, which stops Initialize before
			// mInitialized is set.
			this.mAudioGroupsDictionary = loadedAudioGroups.ToDictionary(_group => _group.name);
		}
		
		this.mInitialized = true;
	}

	public AudioClip GetAudioClip (String iClipName) {
		if (!this.mInitialized) {
			Debug.LogError ("Sound Database: Reciving AudioClip request while database is not initialized.");
			return null;
		}

		if (this.mAudioClipsDictionary != null && this.mAudioClipsDictionary.ContainsKey(iClipName)) {
			return this.mAudioClipsDictionary[iClipName];
		}

		Debug.LogError ("Unable to provide AudioClip: no " + iClipName + " key in dictionary.");
		return null;
	}

	public AudioClip GetAudioClipInGroup (String iGroupName) {
		if (!this.mInitialized) {
			Debug.LogError ("Sound Database: Reciving AudioClip request while database is not initialized.");
			return null;
		}
		
		if (this.mAudioGroupsDictionary == null || !this.mAudioGroupsDictionary.ContainsKey(iGroupName)) {
			Debug.LogError ("Unable to provide AudioClip: no " + iGroupName + " group in dictionary.");
			return null;
		}
		
		AudioSubGroup[] subGroups = this.mAudioGroupsDictionary[iGroupName].subGroups;
		
		// Random.Range with ints excludes its maximum, so indices run from 0 to Length-1. The
		// subgroup is picked first and then a clip within it, so with subgroups of 1 and 4 clips
		// the lone clip plays half the time. An empty array throws IndexOutOfRangeException.
		String[] clipNameSet = subGroups[UnityEngine.Random.Range(0, subGroups.Length)].clipNames;
		
		String clipName = clipNameSet[UnityEngine.Random.Range (0, clipNameSet.Length)];
		return this.GetAudioClip (clipName);
	}

	public AudioClip GetAudioClipInGroup (String iGroupName, String iSubGroupName) {
		if (!this.mInitialized) {
			Debug.LogError ("Sound Database: Reciving AudioClip request while database is not initialized.");
			return null;
		}
		
		if (this.mAudioGroupsDictionary == null || !this.mAudioGroupsDictionary.ContainsKey(iGroupName)) {
			Debug.LogError ("Unable to provide AudioClip: no " + iGroupName + " group in dictionary.");
			return null;
		}
		
		AudioSubGroup subGroup = this.mAudioGroupsDictionary[iGroupName].GetSubGroup(iSubGroupName);

		if (subGroup == null) {
			Debug.LogError ("Unable to provide AudioClip: Unable to get SubGroup (" + iSubGroupName + ") from Group (" + iGroupName + ")");
			return null;
		}

		String[] clipNameSet = subGroup.clipNames;
		
		String clipName = clipNameSet[UnityEngine.Random.Range (0, clipNameSet.Length)];
		return this.GetAudioClip (clipName);
	}

	private Dictionary<String, AudioClip> LoadAudioClipsResourcesDict () {
		// Loads every asset type found there; OfType below keeps only the clips.
		UnityEngine.Object[] audioClipResources = Resources.LoadAll("Sound/");
		if (audioClipResources == null || audioClipResources.Length == 0) {
			Debug.LogError ("Unable to load AudioClips Data from Resources.");
			return null;
		}

		List<AudioClip> loadedClips = audioClipResources.OfType<AudioClip> ().ToList ();
		// Two clips with the same name make ToDictionary throw.
		return loadedClips.ToDictionary (_clip => _clip.name);
	}

	/// <summary>
	/// Calls to this method are removed from builds without UNITY_EDITOR. It checks that every clip
	/// name in every subgroup exists in the clip index, so the index must be loaded first.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void ValidateAudioGroups (AudioGroup[] iAudioGroups) {
		if (iAudioGroups == null || iAudioGroups.Length == 0) {
			Debug.LogError ("AudioGroup Validation error: Loaded AudioGroups is empty.");
			return;
		}

		if (this.mAudioClipsDictionary == null || this.mAudioClipsDictionary.Count == 0) {
			Debug.LogError ("AudioGroup Validation error: AudioClipsDictionary not initilized.");
			return;
		}

		foreach (AudioGroup audioGroup in iAudioGroups) {
			foreach (AudioSubGroup subGroup in audioGroup.subGroups) {
				foreach (String clipName in subGroup.clipNames) {
					if (!this.mAudioClipsDictionary.ContainsKey(clipName)) {
						Debug.LogError ("AudioGroup Validation error: " + audioGroup.name + "/" + subGroup + "/" + clipName + " does not exist in Dictionary.");
					}
				}
			}
		}
	}
}
