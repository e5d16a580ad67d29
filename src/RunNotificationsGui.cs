/*
 * Shows one run notification at a time. Challenges, distance milestones and reward lists are
 * queued as plain objects, and Update takes the next one off the queue only while nothing is
 * active. DisplayNotification picks one of three nested display objects by the item's runtime
 * type, raises the active flag and passes a callback that lowers it when that display's timed run
 * ends. Each display object adds the frame deltas from Update to its elapsed time, animates or
 * fades its elements, and tears itself down when the time is up. All three sit under a root
 * parented to the GUI camera and are placed below a y bound given by the caller.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public class RunNotificationsGui {
	const int   Layer = 5;
	const float ChallengeDisplayTime = 5.0f;
	const float DistanceMilestoneDisplayTime = 4.2f;
	/// <summary>
	/// The challenge display fades out over its last 0.35 s, from 4.65 s to 5 s; the distance
	/// display fades in over its first 0.35 s and out from 3.85 s to 4.2 s.
	/// </summary>
	const float NotificationFadeoutTime = 0.35f;
	
	ChallengeNotificationObject mChallangeNotificationObject;
	DistanceNotificationObject mDistanceNotificationObject;
	RewardsNotificationObject mRewardsNotificationObject;
	
	Camera mGuiCamera;
	GameObject mRoot;
	/// <summary>
	/// Set by DisplayNotification and cleared only by a display's end callback or by Reset; while
	/// it is true nothing is taken off the queue.
	/// </summary>
	bool mNotificationActive = false;
	/// <summary>
	/// Holds Challenge, DistanceNotification or reward-list items as object so all three kinds
	/// share one first-in, first-out order.
	/// </summary>
	Queue<System.Object> mNotificationQueue = new Queue<System.Object>(3);
	float mScale = 1;
	
	
	/// <summary>
	/// The root must exist before the three display objects, since each one parents its own root to
	/// it.
	/// </summary>
	public RunNotificationsGui(Camera iGuiCamera) {
		mGuiCamera = iGuiCamera;
		mRoot = CreateRoot(iGuiCamera);
		mChallangeNotificationObject = new ChallengeNotificationObject(mRoot);
		mDistanceNotificationObject = new DistanceNotificationObject(mRoot, mScale, Layer);
		mRewardsNotificationObject = new RewardsNotificationObject(mRoot, mScale, Layer);
	}
	
	/// <summary>
	/// While a notification is active, all three objects are ticked, but only the enabled one does
	/// anything. When idle, at most one item is taken off the queue per call.
	/// </summary>
	public void Update(float iDeltaTime) {
		if(mNotificationActive) {
			mChallangeNotificationObject.Update(iDeltaTime);
			mDistanceNotificationObject.Update(iDeltaTime);
			mRewardsNotificationObject.Update(iDeltaTime);
		}
		else {
			if(mNotificationQueue.Count > 0) {
				DisplayNotification(mNotificationQueue.Dequeue());
			} 
		}
	}
	
	public void UpdateGuiPositions(float iStatsMinYBound) {
		mChallangeNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound);
		mDistanceNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound);
		mRewardsNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound - 0.01f); // fix slight misplacement
	}
	
	
	/// <summary>
	/// Clears the queue and hides every display without running any end callback, so the active
	/// flag is cleared here directly.
	/// </summary>
	public void Reset() {
		mNotificationActive = false;
		mNotificationQueue.Clear();
		
		mChallangeNotificationObject.Reset();
		mDistanceNotificationObject.Reset();
		mRewardsNotificationObject.Reset();
	}
	
	public void QueueNotification(List<CastleManager.PriceConstructor> iRewardList) {
		// Only queueing a reward list does this; challenges and distances wait their turn. A 100 s
		// step ends a challenge or distance display at once, and ends a reward display holding up
		// to 238 icons (5 + 0.4 × 237 = 99.8 s).
		if(mNotificationActive) {
			// we are about to clear the Notification - we don't want to display a half completed fadeout
			mChallangeNotificationObject.Update(100f);
			mDistanceNotificationObject.Update(100f);
			mRewardsNotificationObject.Update(100f);
		}
		
		mNotificationQueue.Enqueue(iRewardList);
	}
	
	public void QueueNotification(Challenge iChallenge) {
		mNotificationQueue.Enqueue(iChallenge);
	}
	
	public void QueueDistanceNotification(int iDistance) {
		mNotificationQueue.Enqueue(new DistanceNotification(iDistance));
	}
	
	/// <summary>
	/// An item of none of the three types leaves the flag false, so the Update(0) call at the end
	/// takes the next queued item straight away. For a known type, the zero-length tick draws the
	/// new display's starting state in the same frame.
	/// </summary>
	void DisplayNotification(System.Object iBoxedNotification) {
		if(iBoxedNotification is Challenge) {
			mNotificationActive = true;
			mChallangeNotificationObject.Display(iBoxedNotification as Challenge, () => mNotificationActive = false);
		}
		else if(iBoxedNotification is DistanceNotification) {
			mNotificationActive = true;
			mDistanceNotificationObject.Display(iBoxedNotification as DistanceNotification, () => mNotificationActive = false);
		}
		else if(iBoxedNotification is List<CastleManager.PriceConstructor>) {
			mNotificationActive = true;
			mRewardsNotificationObject.Display(iBoxedNotification as List<CastleManager.PriceConstructor>, () => mNotificationActive = false);
		}
		Update(0.0f);
	}
	
	/// <summary>
	/// Parenting to the camera makes every notification follow the camera's transform.
	/// </summary>
	GameObject CreateRoot(Camera iGuiCamera) {
		return new GameObject("Gui Notification Root") {
			transform = { parent = iGuiCamera.transform }
		};
	}
	
	/// <summary>
	/// Wraps a GuiChallengeDisplay that appears at full opacity and only fades out before it is
	/// destroyed.
	/// </summary>
	class ChallengeNotificationObject {
		GameObject mRoot;
		
		GuiChallengeDisplay mActiveChallengeDisplay;
		Action OnEndingCallback;
		
		bool enabled { get; set;}
		float mActivityTime;
		public ChallengeNotificationObject(GameObject iRoot) {
			mRoot = CreateRoot(iRoot);
			
		}
		
		public void Display(Challenge iChallenge, Action OnEndDisplayCallback) {
			this.enabled = true;
			mActivityTime = 0;
			
			mActiveChallengeDisplay = new GuiChallengeDisplay(mRoot, iChallenge, true, false);
			mActiveChallengeDisplay.localPosition = Vector3.zero;
			
			OnEndingCallback = OnEndDisplayCallback;
		}
		
		public void Update(float iDeltaTime) {
			if(!enabled) {
				return;
			}
			
			mActivityTime += iDeltaTime;
			mActiveChallengeDisplay.Update(iDeltaTime);
			// Example: at 4.8 s, alpha = (4.8 − 4.65) / 0.35 ≈ 0.43, so each transparency is set
			// to about 0.57.
			if(mActivityTime > ChallengeDisplayTime - NotificationFadeoutTime) {
				float alpha = (mActivityTime - (ChallengeDisplayTime - NotificationFadeoutTime)) / NotificationFadeoutTime;
				mActiveChallengeDisplay.backpalteGroupTransparency = 1 - 1 * (alpha);
				mActiveChallengeDisplay.iconTransparency = 1 - 1 * (alpha);
				mActiveChallengeDisplay.textTransparency = 1 - 1 * (alpha);
			}
			
			// The display is destroyed before the callback runs, so the outer queue can start the
			// next notification on its next Update.
			if(mActivityTime >= ChallengeDisplayTime) {
				enabled = false;
				
				mActiveChallengeDisplay.Destroy();
				mActiveChallengeDisplay = null;
				
				if(OnEndingCallback != null) {
					OnEndingCallback();
				}
			}
		}
		
		/// <summary>
		/// The display is centred at viewport x 0.5, 0.11 below the bound, at a fixed depth of
		/// −0.4.
		/// </summary>
		public void UpdatePosition(Camera iGuiCamera, float iMinYBound) {
			Vector3 challengePosition = iGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, 0));
			mRoot.transform.position = new Vector3(challengePosition.x, iMinYBound - 0.11f, -0.4f);
		}
		
		GameObject CreateRoot(GameObject iRoot) {
			return new GameObject("Gui Notification Challenge Root") {
				transform = {
					parent = iRoot.transform
				}
			};
		}
		
		/// <summary>
		/// Unlike the timed end, this does not call the stored callback.
		/// </summary>
		public void Reset() {
			enabled = false;
			if(mActiveChallengeDisplay != null) {
				mActiveChallengeDisplay.Destroy();
				mActiveChallengeDisplay = null;
			}
		}
	}
	
	
	class DistanceNotificationObject {
		const float IconScale = 0.22f;
		
		
		/// <summary>
		/// Static, so the curve is loaded once and shared by every instance.
		/// </summary>
		static AnimationCurve mIconScaleAnimation = null;
		
		GameObject mBackplate;
		MeshRenderer mBackplateRenderer;
		float mActivityTime = 0;
		TextMeshShadow mDescriptionTM;
		GameObject mRoot;
		Action OnEndingCallback;
		GameObject mIcon;
		MeshRenderer mIconRenderer;
		float mIconPulseAnimation;
		readonly float mScale;
		int mTargetDistance;
		int mDisplayedDistance;
		float mCounterTickTime;
		
		public DistanceNotificationObject(GameObject iRoot, float iScale, int iLayer) {
			if(mIconScaleAnimation == null) {
				mIconScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Challange Display IconAnimation");
			}
			
			mScale = iScale;
			
			mRoot = CreateRoot(iRoot);
			mBackplate = CreateBackplate(mRoot, iLayer, iScale, out mBackplateRenderer);
			mIcon = CreateIcon(mRoot, iLayer, iScale, out mIconRenderer); 
			
			mDescriptionTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
			mDescriptionTM.parent = mRoot.transform;
			mDescriptionTM.layer = Layer;
			mDescriptionTM.anchor = TextAnchor.MiddleCenter;
			mDescriptionTM.alignment = TextAlignment.Center;
			mDescriptionTM.localPosition = new Vector3(0.0991f, 0.0003f, -0.1f) * iScale;
			
			textScale = 1;
			
			// mEnabled starts true, so this assignment does get past the setter's guard: it hides
			// the backplate and text and sets alpha to 0.
			enabled = false;
		}
		
		bool mEnabled = true;
		
		/// <summary>
		/// The icon is not deactivated here; it is hidden only through the shared alpha reaching 0.
		/// </summary>
		bool enabled {
			set {
				if(mEnabled == value) {
					return;
				}
				mEnabled = value;
				mBackplate.SetActive(value);
				mDescriptionTM.enable = value;
				if(value == false) {
					alpha = 0.0f;
				}
			}
			
			get {
				return mEnabled;
			}
		}
		
		public Bounds bounds {
			get { return mBackplateRenderer.bounds; }
		}
		
		public Vector3 position {
			set {
				mRoot.transform.position = value;
			}
		}
		
		/// <summary>
		/// Starting at −1 means the first assignment, even of 0, is not skipped by the equality
		/// guard.
		/// </summary>
		float mAlpha = -1;
		float alpha {
			set {
				if(mAlpha == value) {
					return;
				}
				mAlpha = value;
				mDescriptionTM.alpha = value;
				mBackplateRenderer.material.SetFloat("_Alpha", value);
				mIconRenderer.material.SetFloat("_Alpha", value);
			}
			
			get {
				return mAlpha;
			}
		}
		
		
		/// <summary>
		/// The text is rewritten only when the number changes, and always gets an "m" suffix.
		/// </summary>
		int displayedDistance {
			get {
				return mDisplayedDistance;
			}
			set {
				if(value == mDisplayedDistance) {
					return;
				}
				
				mDisplayedDistance = value;
				mDescriptionTM.text = value + "m";
			}
		}
		
		
		/// <summary>
		/// Starts at 0, so the constructor's textScale = 1 actually sets the text mesh scale.
		/// </summary>
		float mTextScale;
		float textScale {
			get {
				return mTextScale;
			}
			set {
				if(mTextScale == value) {
					return;
				}
				mTextScale = value;
				mDescriptionTM.localScale = Vector3.one * 0.01f * value;
			}
		}
		
		
		/// <summary>
		/// The value is clamped to 0..1, and changes smaller than 0.0001 are ignored. The icon
		/// scale is IconScale × mScale × the curve value at that point.
		/// </summary>
		float iconPulseAnimation {
			get {
				return mIconPulseAnimation;
			}
			
			set {
				float clampedValue = Mathf.Clamp01(value);
				if(Math.Abs(clampedValue - mIconPulseAnimation) < 0.0001f) {
					return;
				}
				
				mIconPulseAnimation = clampedValue;
				mIcon.transform.localScale = Vector3.one * IconScale * mScale * mIconScaleAnimation.Evaluate(clampedValue);
			}
		}
		public void Update(float iDeltaTime) {
			if(!enabled) {
				return;
			}
			
			mActivityTime += iDeltaTime;
			
			// Example: at 0.2 s, alpha and pulse are both 0.2 / 0.35 ≈ 0.57. At 4.0 s, alpha is 1
			// − (4.0 − 3.85) / 0.35 ≈ 0.57.
			if(mActivityTime < NotificationFadeoutTime) {
				float alpha = mActivityTime / NotificationFadeoutTime;
				this.alpha = alpha;
				this.iconPulseAnimation = mActivityTime / NotificationFadeoutTime;
			}
			else if(mActivityTime > DistanceMilestoneDisplayTime - NotificationFadeoutTime) {
				float alpha = (mActivityTime - (DistanceMilestoneDisplayTime - NotificationFadeoutTime)) / NotificationFadeoutTime;
				this.alpha = 1 - alpha;
			}
			else {
				this.alpha = 1;
			}
			
			// Display starts the counter 5 below the target and adds one each time more than 0.2 s
			// has built up, so it reaches the target after five ticks. The time left over when a
			// tick fires is dropped, not carried over.
			if(mTargetDistance > displayedDistance) {
				mCounterTickTime += iDeltaTime;
				
				if(mCounterTickTime > 0.2f) {
					mCounterTickTime = 0;
					displayedDistance++;
					if(mTargetDistance == displayedDistance) {
						// The jump to 1.3 on the final tick is eased back toward 1 by the Lerp
						// below.
						textScale = 1.3f;
					}
				}
			}
			
			// Each frame closes a fraction of the gap equal to the frame's delta; at about 60 fps
			// that is roughly 1/60 per frame.
			textScale = Mathf.Lerp(textScale, 1, iDeltaTime * 1.0f);
			
			if(mActivityTime >= DistanceMilestoneDisplayTime) {
				this.enabled = false;
				
				if(OnEndingCallback != null) {
					OnEndingCallback();
				}
			}
		}
		
		public void UpdatePosition(Camera iGuiCamera, float iMinYBound) {
			float AdditionalMargin = 0.035f * mScale;
			Vector3 pos = iGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0, 0));
			// The backplate's top edge sits 0.035 × scale below the bound, because the root is
			// lowered by half the backplate's height plus that margin.
			this.position = new Vector3(pos.x, iMinYBound - this.bounds.extents.y - AdditionalMargin , -0.4f);
			mIcon.transform.localPosition = new Vector3(-0.14f, 0, -0.1f);
		}
		
		
		GameObject CreateBackplate(GameObject iRoot, int iLayer, float iScale, out MeshRenderer outBackplateRenderer) {
			GameObject backplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Distance Display Backpalte", ResourceUtils.MaterialType.GuiAlpha, "Meter Notification Backplate");
			backplate.layer = iLayer;
			backplate.transform.parent = iRoot.transform;
			// Scales the plane from the size ResourceUtils gave it, so the final size depends on
			// that texture-derived starting scale.
			backplate.transform.localScale *= 0.155f * iScale;
			outBackplateRenderer = backplate.GetComponent<MeshRenderer>();
			return backplate;
		}
		
		GameObject CreateIcon(GameObject iRoot, int iLayer, float iScale, out MeshRenderer outIconRenderer) {
			GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Distance Display Icon", ResourceUtils.MaterialType.GuiAlpha, "Meter Notification Icon");
			icon.layer = iLayer;
			icon.transform.parent = iRoot.transform;
			icon.transform.localScale *= IconScale * iScale;
			outIconRenderer = icon.GetComponent<MeshRenderer>();
			return icon;
		}
		
		GameObject CreateRoot(GameObject iRoot) {
			return new GameObject("Gui Notification Dustance Root") {
				transform = {
					parent = iRoot.transform
				}
			};
		}
		
		public void Display(DistanceNotification iDistanceNotification, Action OnEndDisplayCallback) {
			this.enabled = true;
			mActivityTime = 0;
			
			textScale = 1;
			mTargetDistance = iDistanceNotification.distance;
			// Example: a 500 m milestone first shows "495m" and counts up to "500m".
			displayedDistance = iDistanceNotification.distance - 5;
			OnEndingCallback = OnEndDisplayCallback;
		}
		
		public void Reset() {
			enabled = false;
		}
	}
	
	class RewardsNotificationObject {
		/// <summary>
		/// Unlike the distance object's curve, these three curves are loaded again for each
		/// instance.
		/// </summary>
		public RewardsNotificationObject(GameObject iRoot, float iScale, int iLayer) {
			mRoot = CreateRoot(iRoot);
			mScale = iScale;
			mLayer = iLayer;

			mScaleInAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/Notification_Reward_ScaleIn");
			mTransparencyAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/Notification_Reward_Transparency");
			mScaleYAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/Notification_Reward_ScaleY");
		}
		
		const float RewardIconScale = 0.24f;
		const float AdditionalElementTimeOffset = 0.4f;
		/// <summary>
		/// Each icon runs its curves over 3 s, starting 0.4 s after the icon before it.
		/// </summary>
		const float IndividualAnimationDuration = 3f;
		
		GameObject mRoot;
		float mScale;
		int mLayer;
		GuiPriceIcon[] mActiveElements;
		bool mEnabled = false;
		float mActivityTime;
		Action OnEndingCallback;
		float mStatusMinYBound;

		
		AnimationCurve mScaleInAnimation;
		AnimationCurve mTransparencyAnimation;
		AnimationCurve mScaleYAnimation;

		bool enabled {
			get { return mEnabled; }
			
			set {
				if(mEnabled == value) {
					return;
				}
				mEnabled = value;
				if(value == false) {
					// Disabling destroys every icon and drops the array, so a later Display must
					// build new icons.
					foreach(GuiPriceIcon icon in mActiveElements) {
						icon.Destroy();
					}
					mActiveElements = null;
				}
			}
		}
		
		public void Update(float iDeltaTime) {
			if(!enabled) {
				return;
			}
			
			mActivityTime += iDeltaTime;
			
			for(int i = 0; i < mActiveElements.Length; ++i) {
				// Example: at 1.5 s, icon 2 has a local time of 1.5 − 0.8 = 0.7 s, which gives a
				// curve time of 0.7 / 3 ≈ 0.233. Icons that have not started yet are clamped to
				// curve time 0.
				float localActivityTime = mActivityTime - AdditionalElementTimeOffset * i;
				float animationTime = Mathf.Clamp01(localActivityTime / IndividualAnimationDuration);
				
				
				mActiveElements[i].scale = new Vector3(1, mScaleYAnimation.Evaluate(animationTime), 1f) * mScaleInAnimation.Evaluate(animationTime);
				mActiveElements[i].transparency = mTransparencyAnimation.Evaluate(animationTime);
			}
			
			// The end time grows with the icon count: 3 icons end at 5 + 0.4 × 2 = 5.8 s.
			if(mActivityTime >= ChallengeDisplayTime + AdditionalElementTimeOffset * (mActiveElements.Length - 1)) {
				enabled = false;
				
				if(OnEndingCallback != null) {
					OnEndingCallback();
				}
			}
		}
		
		
		/// <summary>
		/// Only stores the bound. It is applied when the next Display lays out icons, not to icons
		/// already on screen.
		/// </summary>
		public void UpdatePosition(Camera iGuiCamera, float iStatsMinYBound) {
			mStatusMinYBound = iStatsMinYBound;
		}
		
		
		public void Reset() {
			enabled = false;
		}
		
		GameObject CreateRoot(GameObject iRoot) {
			return new GameObject("Gui Notification Rewards Root") {
				transform = {
					parent = iRoot.transform
				}
			};
		}
		
		public void Display(List<CastleManager.PriceConstructor> iRewards, Action OnEndDisplayCallback) {
			this.enabled = true;
			mActivityTime = 0;
			
			OnEndingCallback = OnEndDisplayCallback;
			// Creates one GuiPriceIcon per reward from its resource type and value. The order of
			// the list sets both the left-to-right position and the animation stagger.
			mActiveElements = iRewards.Select(_resource => new GuiPriceIcon(mRoot, _resource.resourceType, _resource.value, RewardIconScale, true)).ToArray();
			
			UpdateElementsPosition(mActiveElements);
		}
		
		/// <summary>
		/// Every icon is assumed to be as wide as the first one, with a 0.05 gap between icons, and
		/// the row is centred on the root's x. Example: three icons 0.2 wide give a total width of
		/// 0.7, with centres at −0.25, 0 and 0.25.
		/// </summary>
		void UpdateElementsPosition(GuiPriceIcon[] iElements) {
			if((iElements == null) || (iElements.Length == 0)) {
				return;
			}
			
			float totalWidth = 0;
			Bounds referenceBounds = iElements[0].bounds;
			if(iElements.Length == 1) {
				totalWidth = referenceBounds.size.x;
			}
			else {
				for(int i = 0; i < iElements.Length; ++i) {
					totalWidth += referenceBounds.size.x;
					if(i < iElements.Length - 1) {
						totalWidth += 0.05f;
					}
				}
			}
			
			float currentX = -totalWidth * 0.5f + referenceBounds.extents.x;
			for(int i = 0; i < iElements.Length; ++i) {
				// Each icon's top edge sits on the stored status bound, because its centre is half
				// the reference height below it.
				iElements[i].position = new Vector3(currentX, mStatusMinYBound - referenceBounds.extents.y, -0.1f);
				currentX += referenceBounds.size.x + 0.05f;
			}
		}
	}
	

	
	/// <summary>
	/// Wraps the milestone distance so the queue can tell it apart from the other kinds by type.
	/// </summary>
	class DistanceNotification {
		public readonly int distance;
		
		public DistanceNotification(int iDistance) {
			distance = iDistance;
			disntanceString = iDistance.ToString() + "m";	
		}
		
		public string disntanceString {get;set;}
	}
}
