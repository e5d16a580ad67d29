// Stand-in for the Unity engine: Camera (orthographic and perspective projection between world, viewport and screen) and CameraClearFlags.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// Looks down its transform's +Z with its up as screen up, and covers the whole screen.
    /// Viewport points run 0..1 from the bottom left, with z the distance in front of the camera;
    /// screen points are in pixels of Screen.width x Screen.height.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        [JsonProperty] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [JsonProperty] public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [JsonProperty] public bool orthographic { get; set; }
        /// <summary>Half the view height in world units, for an orthographic camera.</summary>
        [JsonProperty] public float orthographicSize { get; set; } = 5f;
        /// <summary>Vertical field of view in degrees, for a perspective camera.</summary>
        [JsonProperty] public float fieldOfView { get; set; } = 60f;
        [JsonProperty] public float nearClipPlane { get; set; } = 0.3f;
        [JsonProperty] public float farClipPlane { get; set; } = 1000f;
        /// <summary>Draw order: cameras with a greater depth draw later (on top).</summary>
        [JsonProperty] public float depth { get; set; }
        /// <summary>The layers drawn: bit n set draws objects of layer n.</summary>
        [JsonProperty] public int cullingMask { get; set; } = -1;
        /// <summary>The layers whose objects get mouse events (OnMouseDown etc., not sent here).</summary>
        [JsonProperty] public int eventMask { get; set; } = -1;

        /// <summary>The enabled cameras on active objects, in drawing order (by depth).</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> lCameras = new List<Camera>();
                foreach (GameObject lObject in GameObject.sceneObjects)
                {
                    if (lObject == null || !lObject.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Camera lCamera in lObject.GetComponents<Camera>())
                    {
                        if (lCamera.enabled)
                        {
                            lCameras.Add(lCamera);
                        }
                    }
                }
                Camera[] lResult = lCameras.ToArray();
                Array.Sort(lResult, (a, b) => a.depth.CompareTo(b.depth));
                return lResult;
            }
        }

        /// <summary>Width over height of the screen.</summary>
        public float aspect
        {
            get
            {
                float lHeight = pixelHeight;
                return lHeight > 0f ? pixelWidth / lHeight : 1f;
            }
        }

        private float pixelWidth
        {
            get { return Screen.width; }
        }

        private float pixelHeight
        {
            get { return Screen.height; }
        }

        /// <summary>World to camera space: the transform's inverse without scale, Z flipped (camera space looks down -Z, as OpenGL).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 lWorldToLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * lWorldToLocal;
            }
        }

        /// <summary>Camera space to clip space (OpenGL convention).</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float lHalfWidth = orthographicSize * aspect;
                    return Matrix4x4.Ortho(-lHalfWidth, lHalfWidth, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        /// <summary>x and y 0..1 across the view from the bottom left; z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 lCameraSpace = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 lClip = projectionMatrix * new Vector4(lCameraSpace.x, lCameraSpace.y, lCameraSpace.z, 1f);
            return new Vector3((lClip.x / lClip.w + 1f) * 0.5f, (lClip.y / lClip.w + 1f) * 0.5f, -lCameraSpace.z);
        }

        /// <summary>Pixels from the bottom left of the screen; z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 lViewport = WorldToViewportPoint(position);
            return new Vector3(lViewport.x * pixelWidth, lViewport.y * pixelHeight, lViewport.z);
        }

        /// <summary>The world point at viewport x, y, position.z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float lDistance = position.z;
            float lNdcX = position.x * 2f - 1f;
            float lNdcY = position.y * 2f - 1f;
            float lHalfHeight = orthographic
                ? orthographicSize
                : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * lDistance;
            Vector3 lCameraSpace = new Vector3(lNdcX * lHalfHeight * aspect, lNdcY * lHalfHeight, -lDistance);
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(lCameraSpace);
        }

        /// <summary>Screen pixels to viewport 0..1; z is kept.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        /// <summary>
        /// The ray through a screen pixel, starting on the near plane: along the view direction for
        /// an orthographic camera, away from the camera's position for a perspective one.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 lViewport = ScreenToViewportPoint(position);
            Vector3 lOrigin = ViewportToWorldPoint(new Vector3(lViewport.x, lViewport.y, nearClipPlane));
            if (orthographic)
            {
                return new Ray(lOrigin, transform.rotation * Vector3.forward);
            }
            Vector3 lFar = ViewportToWorldPoint(new Vector3(lViewport.x, lViewport.y, nearClipPlane + 1f));
            return new Ray(lOrigin, lFar - lOrigin);
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            Camera lSource = (Camera)iSource;
            clearFlags = lSource.clearFlags;
            backgroundColor = lSource.backgroundColor;
            orthographic = lSource.orthographic;
            orthographicSize = lSource.orthographicSize;
            fieldOfView = lSource.fieldOfView;
            nearClipPlane = lSource.nearClipPlane;
            farClipPlane = lSource.farClipPlane;
            depth = lSource.depth;
            cullingMask = lSource.cullingMask;
            eventMask = lSource.eventMask;
        }
    }
}
