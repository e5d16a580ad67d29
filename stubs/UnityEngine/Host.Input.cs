// Stand-in for the Unity engine: the host's side of Input (touches, mouse, keys and tilt for the coming frames).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        private static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
        private static readonly List<Touch> sPendingTouches = new List<Touch>();
        private static readonly Dictionary<int, Vector2> sFingerPositions = new Dictionary<int, Vector2>();
        private static readonly Dictionary<int, float> sFingerTimes = new Dictionary<int, float>();

        /// <summary>Where the mouse is (pixels, origin bottom left), from the next frame on; a touch moves it too.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>The device's acceleration (Input.acceleration), from the next frame on.</summary>
        public static Vector3 acceleration { get; set; }

        /// <summary>Holds or releases a key from the next frame on (GetKeyDown / GetKeyUp in the frame it changes).</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                sKeys.Add(key);
            }
            else
            {
                sKeys.Remove(key);
            }
        }

        /// <summary>Holds or releases mouse button 0, 1 or 2 from the next frame on.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            SetKey(KeyCode.Mouse0 + button, down);
        }

        /// <summary>
        /// A finger's state for the next frame only (position in pixels, origin bottom left). A
        /// finger on the screen needs a touch every frame: Began, then Moved or Stationary, then
        /// Ended. deltaPosition and deltaTime come from the finger's previous touch.
        /// </summary>
        public static void AddTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            sPendingTouches.Add(new Touch { fingerId = fingerId, position = position, phase = phase, tapCount = 1 });
        }

        private static void BeginInputFrame()
        {
            Touch[] lTouches = sPendingTouches.ToArray();
            sPendingTouches.Clear();
            for (int i = 0; i < lTouches.Length; i++)
            {
                int lFinger = lTouches[i].fingerId;
                Vector2 lLast;
                float lLastTime;
                if (lTouches[i].phase != TouchPhase.Began && sFingerPositions.TryGetValue(lFinger, out lLast) && sFingerTimes.TryGetValue(lFinger, out lLastTime))
                {
                    lTouches[i].deltaPosition = lTouches[i].position - lLast;
                    lTouches[i].deltaTime = Time.unscaledTime - lLastTime;
                }
                if (lTouches[i].phase == TouchPhase.Ended || lTouches[i].phase == TouchPhase.Canceled)
                {
                    sFingerPositions.Remove(lFinger);
                    sFingerTimes.Remove(lFinger);
                }
                else
                {
                    sFingerPositions[lFinger] = lTouches[i].position;
                    sFingerTimes[lFinger] = Time.unscaledTime;
                }
            }
            if (lTouches.Length > 0)
            {
                mousePosition = new Vector3(lTouches[0].position.x, lTouches[0].position.y, 0f);
            }
            Input.BeginFrame(sKeys, mousePosition, acceleration, lTouches);
        }
    }
}
