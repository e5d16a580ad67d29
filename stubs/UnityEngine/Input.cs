// Stand-in for the Unity engine: Input, this frame's touches, mouse, keys and acceleration (fed by the host).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The state is taken from the host at the start of each frame (Host.Frame). Mouse buttons
    /// are also keys (KeyCode.Mouse0..2). As in Unity, touches drive the mouse: the first
    /// touch moves mousePosition and holds button 0 until it ends.
    /// </summary>
    public class Input
    {
        private static HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        private static HashSet<KeyCode> sHeldBefore = new HashSet<KeyCode>();
        private static Vector3 sMousePosition;
        private static Vector3 sAcceleration;
        private static Touch[] sTouches = new Touch[0];

        /// <summary>Pixels, origin at the bottom left.</summary>
        public static Vector3 mousePosition
        {
            get { return sMousePosition; }
        }

        public static Vector3 acceleration
        {
            get { return sAcceleration; }
        }

        public static int touchCount
        {
            get { return sTouches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])sTouches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return sTouches[index];
        }

        public static bool GetKey(KeyCode key)
        {
            return sHeld.Contains(key);
        }

        /// <summary>True in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return sHeld.Contains(key) && !sHeldBefore.Contains(key);
        }

        /// <summary>True in the frame the key went up.</summary>
        public static bool GetKeyUp(KeyCode key)
        {
            return !sHeld.Contains(key) && sHeldBefore.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        /// <summary>Takes this frame's state from the host.</summary>
        internal static void BeginFrame(HashSet<KeyCode> iKeys, Vector3 iMousePosition, Vector3 iAcceleration, Touch[] iTouches)
        {
            sHeldBefore = sHeld;
            sHeld = new HashSet<KeyCode>(iKeys);
            sMousePosition = iMousePosition;
            sAcceleration = iAcceleration;
            sTouches = iTouches;
            if (iTouches.Length > 0)
            {
                Touch lFirst = iTouches[0];
                sMousePosition = new Vector3(lFirst.position.x, lFirst.position.y, 0f);
                if (lFirst.phase == TouchPhase.Ended || lFirst.phase == TouchPhase.Canceled)
                {
                    sHeld.Remove(KeyCode.Mouse0);
                }
                else
                {
                    sHeld.Add(KeyCode.Mouse0);
                }
            }
        }
    }
}
