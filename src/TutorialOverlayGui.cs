/*
 * Shows tutorial overlays on the GUI camera in response to overlays broadcast by the tutorial
 * controller. An overlay whose trigger offset is near zero is displayed at once; the rest wait in
 * a schedule, stamped with their arrival time, until Update finds them due. Displaying builds an
 * OverlayObject matching the overlay's type (a text message, a gesture animation or a skip button)
 * under one root parented to the camera. An OverlayCleaner instead destroys every active object
 * and drops everything scheduled. Update ticks each active object and destroys those that report
 * themselves ready, and OnInputRelease passes release rays to them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialOverlayGui
{
    /// <summary>
    /// Every button, text and gesture object created here is put on this layer.
    /// </summary>
    private const int Layer = 5;

    private readonly Camera mGuiCamera;
    private GameObject    mRoot;

    /// <summary>
    /// Overlays waiting for their trigger offset. mActiveOverlays holds the displayed objects, each
    /// destroyed by this class.
    /// </summary>
    private List<Overlay>       mScheduledOverlays = new List<Overlay>(2);
    private List<OverlayObject> mActiveOverlays = new List<OverlayObject>(2);

    // Instantiation
    public TutorialOverlayGui(Camera iGuiCamera)
    {
        mGuiCamera = iGuiCamera;
        mRoot = CreateRoot(iGuiCamera);

        // Overlays arrive only through this subscription to the tutorial controller.
        CommonObjects.tutorialController.overlayBroadcast += OnReceiveOverlay;
    }

    // Methods
    public void  Update(float iDeltaTime)
    {
        UpdateSchedule();

        // Walks backwards so RemoveAt does not skip an element. An object that flags itself during
        // its own Update is destroyed in the same pass.
        for (int i = mActiveOverlays.Count - 1; i >= 0; i--)
        {
            var overlay = mActiveOverlays[i];
            overlay.Update(iDeltaTime);

            if (overlay.isReadyForDestruction)
            {
                overlay.Destroy();
                mActiveOverlays.RemoveAt(i);
            }
        }
    }

    public void UpdateGuiPositions()
    {

    }

    public void Reset()
    {

    }

    public void OnInputRelease(Ray iRay)
    {
        // Delivered to every active object, newest first; the next Update destroys any object
        // flagged here.
        for (int i = mActiveOverlays.Count - 1; i >= 0; i--)
        {
            mActiveOverlays[i].OnInputRelease(iRay);
        }
    }

    private void CleanOverlays()
    {
        // Destroys each object's scene objects before dropping it from the list.
        for (int i = mActiveOverlays.Count - 1; i >= 0; i--)
        {
            mActiveOverlays[i].Destroy();
            mActiveOverlays.RemoveAt(i);
        }

        mActiveOverlays.Clear();
        // Clearing the schedule also discards overlays still waiting, including later cleaners.
        mScheduledOverlays.Clear();
    }

    private void UpdateSchedule()
    {
        if(mScheduledOverlays.Count == 0)
        {
            return;
        }

        // Backwards so removing a due overlay does not skip the next one; several overlays due in
        // the same frame are shown in reverse order of arrival. A due cleaner empties the schedule,
        // which ends the loop.
        for(int i = mScheduledOverlays.Count - 1; i >= 0 && i < mScheduledOverlays.Count; --i)
        {
            var overlay = mScheduledOverlays[i];
            // Due time is arrival plus offset on Time.time, which follows the time scale, so a
            // paused game holds scheduled overlays back.
            if(overlay.mReceivedTime + overlay.triggerTimeOffset <= Time.time)
            {
                mScheduledOverlays.RemoveAt(i);
                DisplayOverlay(overlay);
            }
        }
    }

    private void  OnReceiveOverlay(Overlay iOverlay)
    {
        // Offsets under 0.001 count as immediate, so those overlays are shown without being
        // stamped. Others get their arrival time written onto the overlay instance itself.
        if(iOverlay.triggerTimeOffset < 0.001f)
        {
            DisplayOverlay(iOverlay);
        }
        else
        {
            iOverlay.mReceivedTime = Time.time;
            mScheduledOverlays.Add(iOverlay);
        }
    }

    private void  DisplayOverlay(Overlay iOverlay)
    { 
        // Cleaners are handled before OverlayObject.Create, which has no branch for them.
        if(iOverlay is OverlayCleaner)
        {
            CleanOverlays();
            return;
        }

        // The new object's scene objects go under mRoot, and this class owns it from here on.
        var overlayObject = OverlayObject.Create(iOverlay, mRoot, mGuiCamera);
        mActiveOverlays.Add(overlayObject);
    }

    private GameObject  CreateRoot(Camera iGuiCamera)
    { 
        var go = new GameObject("Tutorial Overlay");
        // Parenting to the GUI camera makes all overlay objects move with it.
        go.transform.parent = iGuiCamera.transform;

        return go;
    }

    #region OVERLAY

    public abstract class Overlay
    {
        /// <summary>
        /// Seconds to wait after the overlay is received before it is displayed.
        /// </summary>
        public float triggerTimeOffset { get; private set; }
        public float  mReceivedTime;

        public Overlay(float iTimeOffset)
        {
            triggerTimeOffset = iTimeOffset;
        }
    }

    public class OverlayTutorialSkip : Overlay
    {
        public readonly Action OnSkipPress;

        /// <summary>
        /// Always built with offset 0, so a skip button is shown the moment it arrives.
        /// </summary>
        public OverlayTutorialSkip(Action iOnSkipPress) : base(0f)
        {
            OnSkipPress = iOnSkipPress;
        }
    }

    public class OverlayGesture : Overlay
    {
        public enum GestureType
        {
            SwipeUp,
            SwipeDown,
            SwipeLeft,
            SwipeRight,
            DeviceShake,
            MonsterBtnTap,
        }

        public readonly GestureType  gestureType;

        public OverlayGesture(GestureType iGestureType, float iTimeOffset = 0f) : base(iTimeOffset)
        {
            gestureType = iGestureType;
        }
    }

    public class OverlayMessage : Overlay
    {
        public readonly string  text;

        public OverlayMessage(string iText, float iTimeOffset = 0f) : base(iTimeOffset)
        {
            text = iText;
        }
    }

    public class OverlayCleaner : Overlay
    {
        public OverlayCleaner(float iTimeOffset = 0f): base(iTimeOffset)
        {
        }
    }

    #endregion OVERLAY

    #region OVERLAY OBJECTS

    private abstract class OverlayObject
    {
        /// <summary>
        /// Lifetime in seconds for message objects; the skip button uses its own 8-second limit.
        /// </summary>
        protected const float   MaxLifetime = 4f;

        protected float mTimeAlive;
        public bool     isReadyForDestruction { get; protected set; }

        /// <summary>
        /// Picks the object type from the overlay's runtime type; an overlay matching none of the
        /// checks gives null.
        /// </summary>
        public static OverlayObject Create(Overlay iOverlay, GameObject iRoot, Camera iGuiCamera)
        {
            if (iOverlay is OverlayMessage)
            {
                return new OverlayMessageObject(iOverlay as OverlayMessage, iRoot);
            }
            if(iOverlay is OverlayGesture)
            {
                return OverlayGestureObject.Create(iOverlay as OverlayGesture, iRoot, iGuiCamera);
            }
            if (iOverlay is OverlayTutorialSkip)
            {
                return new OverlayTutorialSkipObject(iOverlay as OverlayTutorialSkip, iRoot);
            }

            return null;
        }

        public abstract void Update(float iDeltaTime);
        public virtual void OnInputRelease(Ray iRay)
        {}
        public abstract void Destroy();
    }

    private class OverlayTutorialSkipObject : OverlayObject
    {
        private const   string ButtonTextureLocation = "Gui/Prorotype/Buttons/Button_AvatarsBuy_Inactive";

        private GuiButton   mButton;
        private TextMesh    mTextMesh;

        private Action      mOnButtonPress;

        public OverlayTutorialSkipObject(OverlayTutorialSkip iOverlay, GameObject iRoot)
        {
            mOnButtonPress = iOverlay.OnSkipPress;

            // The button is 0.18 in size and placed 0.65 below the root's origin; the label is
            // built separately and moved next to it.
            mButton = LoadButton(iRoot, 0.18f, ButtonTextureLocation);
            mButton.localPosition = new Vector3(0f, -0.65f, 0f);

            mTextMesh = InitializeWarningDisplay(iRoot);
            mTextMesh.transform.localPosition = mButton.localPosition + new Vector3(0f, 0.01f, -0.05f);
            mTextMesh.text = "Skip";
        }

        public override void Update(float iDeltaTime)
        {
            mTimeAlive += iDeltaTime;

            // The skip button stays for 8 seconds, twice the base MaxLifetime.
            if (mTimeAlive > 8f)
            {
                isReadyForDestruction = true;
            }
        }

        public override void OnInputRelease(Ray iRay)
        {
            // A hit flags the button for removal before calling the skip action, and the next
            // Update destroys it.
            if (mButton.Raycast(iRay))
            {
                isReadyForDestruction = true;

                if (mOnButtonPress != null)
                {
                    mOnButtonPress();
                }
            }
        }

        public override void Destroy()
        {
            mButton.Destroy();
            UnityEngine.Object.Destroy(mTextMesh.gameObject);
        }

        #region INFRASTRUCTURE
        protected GuiButton LoadButton(GameObject iRoot, float iSize, string iTextureLocation)
        {
            Texture2D texture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
            // A missing texture is logged, and the button is still built with a null texture.
            if (texture == null)
                Debug.LogError("OverlayTutorialSkipObject: Unable to load Button texture at " + iTextureLocation);

            GuiButton button = new GuiButton(iRoot, null);
            button.texture = texture;
            button.size = iSize;
            button.layer = Layer;

            button.ApplyTextureProportionalSize();
            return button;
        }

        private TextMesh  InitializeWarningDisplay(GameObject iRoot)
        {
            string font = null;

            TextMesh textMesh = TextMeshCreator.Create(font);
            textMesh.gameObject.layer = Layer;
            textMesh.name = "Tutorial Button Text";
            textMesh.transform.parent = iRoot.transform;

            textMesh.anchor = TextAnchor.MiddleCenter;
            textMesh.alignment = TextAlignment.Center;
            // Scale and colour are fixed here; the constructor sets the label's position relative
            // to the button.
            textMesh.transform.localScale = new Vector3(0.0308846f, 0.0308846f, 0.0308846f);
            textMesh.color = new Color32(75, 118, 8, 255);

            return textMesh;
        }
        #endregion //INFRASTRUCTURE

    }

    private class OverlayMessageObject : OverlayObject
    {
        private TextMesh    mTextMesh;
        private float       mAlpha;

        private float alpha
        {
            set
            {
                if (Math.Abs(value - mAlpha) < 0.03f)
                {
                    return;
                }

                mAlpha = value;

                mTextMesh.color = new Color(mTextMesh.color.r, mTextMesh.color.g, mTextMesh.color.b, value);
            }
        }

        public OverlayMessageObject(OverlayMessage iOverlayMessage, GameObject iRoot)
        {
            mTextMesh = CreateTextMesh(iRoot);
            mTextMesh.text = iOverlayMessage.text;
        }

        public override void Update(float iDeltaTime)
        {
            mTimeAlive += iDeltaTime;
            // Messages are flagged after MaxLifetime, 4 seconds, and the owning Update removes
            // them.
            if (mTimeAlive > MaxLifetime)
            {
                isReadyForDestruction = true;
            }
        }

        public override void Destroy()
        {
            GameObject.Destroy(mTextMesh.gameObject);
        }

        private TextMesh CreateTextMesh(GameObject iRoot)
        {
            // TextMesh
            string font = null;

            // init
            TextMesh textMesh = TextMeshCreator.Create(font);
            textMesh.gameObject.layer = Layer;
            textMesh.name = "Tutorial Overlay Message";
            textMesh.transform.parent = iRoot.transform;

            textMesh.anchor = TextAnchor.MiddleCenter;
            textMesh.alignment = TextAlignment.Center;
            textMesh.transform.localScale = new Vector3(0.03983179f, 0.0398318f, 0.0398318f);
            // Messages sit at a fixed local height of 0.48 under the root, centred on the text.
            textMesh.transform.localPosition = new Vector3(0f, 0.48f, 0f);

            return textMesh;
        }
    }

    /// <summary>
    /// Base for gesture animations: each instance owns one mesh object loaded from meshLocation and
    /// lets its subclass pose it every frame.
    /// </summary>
    private abstract class OverlayGestureObject : OverlayObject
    {
        /// <summary>
        /// Hides the base constant with the same 4 seconds; gesture objects count mLifetime rather
        /// than mTimeAlive.
        /// </summary>
        protected const     float   MaxLifetime = 4f;

        protected readonly  Camera  mGuiCamera;

        protected readonly GameObject   mGestureObject;
        private MeshRenderer            mMeshRenderer;
        protected float                 mLifetime;

        public abstract string meshLocation { get; }

        public OverlayGestureObject(GameObject iRoot, Camera iGuiCamera)
        {
            mGuiCamera = iGuiCamera;
            // meshLocation is read from the base constructor, before any derived constructor body
            // runs, so overrides must return values that do not depend on state set there.
            mGestureObject = CreateGestureObject(iRoot, meshLocation, out mMeshRenderer);
        }

        public static OverlayGestureObject Create(OverlayGesture iOverlay, GameObject iRoot, Camera iGuiCamera)
        {
            if (iOverlay.gestureType == OverlayGesture.GestureType.SwipeUp)
            {
                return new OverlayGestureSwipeUp(iRoot, iGuiCamera);
            }
            if (iOverlay.gestureType == OverlayGesture.GestureType.SwipeDown)
            {
                return new OverlayGestureSwipeDown(iRoot, iGuiCamera);
            }
            if (iOverlay.gestureType == OverlayGesture.GestureType.SwipeLeft)
            {
                return new OverlayGestureSwipeLeft(iRoot, iGuiCamera);
            }
            if (iOverlay.gestureType == OverlayGesture.GestureType.SwipeRight)
            {
                return new OverlayGestureSwipeRight(iRoot, iGuiCamera);
            }
            if(iOverlay.gestureType == OverlayGesture.GestureType.DeviceShake)
            {
                return new OverlayGestureDeviceShake(iRoot, iGuiCamera);
            }
            if(iOverlay.gestureType == OverlayGesture.GestureType.MonsterBtnTap)
            {
                return new OverlayGestureMonsterBtnTap(iRoot, iGuiCamera);
            }

            return null;
        }

        public override void Update(float iDeltaTime)
        {
            // Counts mLifetime, runs the subclass animation every frame, then flags removal after
            // 4 seconds.
            mLifetime += iDeltaTime;

            UpdateAnimation();

            if (mLifetime > MaxLifetime)
            {
                isReadyForDestruction = true;
            }
        }

        public override void Destroy()
        {
            UnityEngine.Object.Destroy(mGestureObject);
        }

        protected abstract void UpdateAnimation();

        protected  GameObject CreateGestureObject(GameObject iRoot, string iMeshLocation, out MeshRenderer outMeshRenderer)
        {
            // Builds a vertex-coloured mesh object from the resource path and resets its local
            // position and rotation, so each subclass starts from the root's origin.
            GameObject  meshGo = ResourceUtils.AssableGameObject(null, iMeshLocation, ResourceUtils.MaterialType.VertexColor, "Tutorial Gesture Object");
            meshGo.transform.parent = iRoot.transform;
            meshGo.layer = Layer;

            meshGo.transform.localPosition = Vector3.zero;
            meshGo.transform.localEulerAngles = Vector3.zero;

            outMeshRenderer = meshGo.GetComponent<MeshRenderer>();

            return meshGo;
        }
    }

    private class OverlayGestureSwipeDown : OverlayGestureObject
    {
        public override string meshLocation { get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; } }

        public OverlayGestureSwipeDown(GameObject iRoot, Camera iGuiCamera) : base(iRoot, iGuiCamera)
        {
        }

        protected override void UpdateAnimation()
        {
            // Same arrow mesh as the other swipes, turned 180 degrees about z; the angle is
            // reapplied every frame though it does not change.
            mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
        }
    }

    private class OverlayGestureSwipeUp : OverlayGestureObject
    {
        public override string meshLocation { get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; } }

        public OverlayGestureSwipeUp(GameObject iRoot, Camera iGuiCamera) : base(iRoot, iGuiCamera)
        {    
        }

        protected override void UpdateAnimation()
        {
            mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }
    }

    private class OverlayGestureSwipeLeft : OverlayGestureObject
    {
        public override string meshLocation { get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; } }

        public OverlayGestureSwipeLeft(GameObject iRoot, Camera iGuiCamera) : base(iRoot, iGuiCamera)
        { 
        }

        protected override void UpdateAnimation()
        {
            // Left and right use the same arrow turned 90 and 270 degrees about z.
            mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        }
    }

    private class OverlayGestureSwipeRight : OverlayGestureObject
    {
        public override string meshLocation { get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; } }

        public OverlayGestureSwipeRight(GameObject iRoot, Camera iGuiCamera) : base(iRoot, iGuiCamera)
        {
        }

        protected override void UpdateAnimation()
        {
            mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
        }
    }

    private class OverlayGestureDeviceShake : OverlayGestureObject
    {
        public override string meshLocation { get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-ipad"; } }

        public OverlayGestureDeviceShake(GameObject iRoot, Camera iGuiCamera) : base(iRoot, iGuiCamera)
        {
        }

        protected override void UpdateAnimation()
        {
            // PingPong sweeps 0..60 at 150 degrees per second and is shifted to swing between -30
            // and 30 degrees. One full back-and-forth takes 0.8 seconds of real time.
            mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.PingPong(Time.realtimeSinceStartup * 150f, 60f) - 30f);
        }
    }

    private class OverlayGestureMonsterBtnTap : OverlayGestureObject
    {
        public override string meshLocation { get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-finger"; } }

        public OverlayGestureMonsterBtnTap(GameObject iRoot, Camera iGuiCamera) : base(iRoot, iGuiCamera)
        {
        }

        protected override void UpdateAnimation()
        {
            var offset = new Vector3(0.01f, 0.005f, -0.1f);
            // Viewport (1, 0) is the bottom-right corner of the GUI camera's view, and z 0 is the
            // distance from the camera passed to ViewportToWorldPoint.
            var viewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 0f, 0f));

            // World rotation and position are set directly, so the root's transform does not place
            // this object, and it is re-placed every frame.
            mGestureObject.transform.eulerAngles = new Vector3(11.11256f, 1.078772f, 204.8338f);
            mGestureObject.transform.position = viewportPoint + offset;

            // PingPong on Time.unscaledTime * 8 rises and falls over 0.25 seconds and exceeds 0.5
            // for half of it, so the finger blinks on and off every 0.125 seconds. Deactivating it
            // does not stop this method, because the owning GUI calls Update, not Unity.
            bool enablePointer = Mathf.PingPong(Time.unscaledTime * 8f, 1f) > 0.5f;
            mGestureObject.SetActive(enablePointer);
        }
    }

    #endregion //OVERLAY OBJECTS
}
