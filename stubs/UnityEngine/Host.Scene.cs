// Stand-in for the Unity engine: the host's view of the scene (what each camera shows: texts and colliders on screen).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// Something a camera shows: kind "text" (a TextMesh, with its text) or "collider" (an
        /// object with an enabled collider, text null); name is its GameObject's; rect is its box
        /// on screen in pixels, Unity's screen space (x right, y up from the bottom left).
        /// </summary>
        public readonly struct SceneElement
        {
            public SceneElement(string kind, string name, string text, Rect rect)
            {
                this.kind = kind;
                this.name = name;
                this.text = text;
                this.rect = rect;
            }

            public string kind { get; }

            public string name { get; }

            public string text { get; }

            public Rect rect { get; }
        }

        /// <summary>
        /// The texts and colliders iCamera shows: on active objects of a layer in its cullingMask,
        /// between its clip planes and at least partly on the screen. Texts need an enabled
        /// renderer and some text.
        /// </summary>
        public static IReadOnlyList<SceneElement> SceneElements(Camera iCamera)
        {
            List<SceneElement> lElements = new List<SceneElement>();
            foreach (GameObject lObject in GameObject.sceneObjects)
            {
                if (!lObject.activeInHierarchy || (iCamera.cullingMask & (1 << lObject.layer)) == 0)
                {
                    continue;
                }
                Rect lRect;
                TextMesh lText = lObject.GetComponent<TextMesh>();
                Renderer lRenderer = lObject.GetComponent<Renderer>();
                if (lText != null && !string.IsNullOrEmpty(lText.text) && lRenderer != null && lRenderer.enabled
                    && TryScreenRect(iCamera, lRenderer.bounds, out lRect))
                {
                    lElements.Add(new SceneElement("text", lObject.name, lText.text, lRect));
                }
                foreach (Collider lCollider in lObject.GetComponents<Collider>())
                {
                    if (lCollider.isLive && TryScreenRect(iCamera, lCollider.bounds, out lRect))
                    {
                        lElements.Add(new SceneElement("collider", lObject.name, null, lRect));
                        break;
                    }
                }
            }
            return lElements;
        }

        /// <summary>The screen rectangle around a world box, if the camera shows some of it.</summary>
        private static bool TryScreenRect(Camera iCamera, Bounds iBounds, out Rect oRect)
        {
            oRect = new Rect();
            Vector3 lMin = iBounds.min;
            Vector3 lMax = iBounds.max;
            float lLeft = float.MaxValue, lBottom = float.MaxValue, lRight = float.MinValue, lTop = float.MinValue;
            float lNearest = float.MaxValue, lFarthest = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 lCorner = new Vector3((i & 1) == 0 ? lMin.x : lMax.x, (i & 2) == 0 ? lMin.y : lMax.y, (i & 4) == 0 ? lMin.z : lMax.z);
                Vector3 lScreen = iCamera.WorldToScreenPoint(lCorner);
                if (!iCamera.orthographic && lScreen.z <= 0f)
                {
                    return false;
                }
                lLeft = Math.Min(lLeft, lScreen.x);
                lRight = Math.Max(lRight, lScreen.x);
                lBottom = Math.Min(lBottom, lScreen.y);
                lTop = Math.Max(lTop, lScreen.y);
                lNearest = Math.Min(lNearest, lScreen.z);
                lFarthest = Math.Max(lFarthest, lScreen.z);
            }
            if (lFarthest < iCamera.nearClipPlane || lNearest > iCamera.farClipPlane
                || lRight < 0f || lLeft > Screen.width || lTop < 0f || lBottom > Screen.height)
            {
                return false;
            }
            oRect = new Rect(lLeft, lBottom, lRight - lLeft, lTop - lBottom);
            return true;
        }
    }
}
