/*
 * Drives Unity's global Time.timeScale from a mode: fixed at 1 or 0, a smooth fade toward either,
 * or a caller-set value. Update must be called every frame for fades to progress, while setting
 * the mode applies it at once.
 */
using UnityEngine;

public static class TimeScaleController
{
	public static TimeScaleController.TimeScaleType timeScale
	{
		get
		{
			return TimeScaleController.mTimeScale;
		}
		set
		{
			if (value == TimeScaleController.mTimeScale)
			{
				return;
			}
			TimeScaleController.mTimeScale = value;
			// Changes at frames 10 and 11 log this error; a fade finishing inside Update counts as
			// a change too.
			if (Time.frameCount <= TimeScaleController.mLastChangeFrame + 1)
			{
				Debug.LogError("TimeScaleController: Time scale changed second time in a span of two frames. Probably should not happen.");
			}
			TimeScaleController.mLastChangeFrame = Time.frameCount;
			// Stopped and Running take effect this frame, and a finishing fade re-enters Update
			// here to snap to exactly 0 or 1.
			TimeScaleController.Update();
		}
	}

	public static float manualControlTimeScale { get; set; }

	public static void Update()
	{
		if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Running)
		{
			Time.timeScale = 1f;
		}
		else if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.Stopped)
		{
			Time.timeScale = 0f;
		}
		else if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.AnimatingStopped)
		{
			// Each frame closes the fraction 4 × unscaled delta of the gap, about 6.7% at 60 fps,
			// so the fade slows as it nears the target; unscaled time keeps it moving as the scale
			// shrinks.
			Time.timeScale = Mathf.Lerp(Time.timeScale, 0f, Time.unscaledDeltaTime * 4f);
			// Without this snap the fade would only approach 0; switching to Stopped sets it
			// exactly.
			if (Time.timeScale < 0.03f)
			{
				TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Stopped;
			}
		}
		else if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.AnimatingRunning)
		{
			Time.timeScale = Mathf.Lerp(Time.timeScale, 1f, Time.unscaledDeltaTime * 4f);
			if (Time.timeScale > 0.997f)
			{
				TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
			}
		}
		else if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.ManualControl)
		{
			// Passed straight through, and 0 until a caller sets it.
			Time.timeScale = TimeScaleController.manualControlTimeScale;
		}
	}

	private static int mLastChangeFrame = 0;

	/// <summary>
	/// Starts as Running, the enum's first member.
	/// </summary>
	private static TimeScaleController.TimeScaleType mTimeScale;

	public enum TimeScaleType
	{
		Running,
		AnimatingRunning,
		AnimatingStopped,
		Stopped,
		ManualControl
	}
}
