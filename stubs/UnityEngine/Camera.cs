// Stand-in for the Unity engine: Camera with Camera.main and a real perspective/orthographic projection between world points and screen pixels.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Looks along its transform's forward (+Z local); the view covers the whole screen, origin at the
    /// bottom-left pixel. Scale on the camera's transform is ignored, as in Unity.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;

        public float aspect => Screen.height != 0 ? Screen.width / (float)Screen.height : 1f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Live<Camera>())
                    if (c != null && c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        void HalfExtents(out float halfW, out float halfH)
        {
            halfH = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            halfW = halfH * aspect;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = Quaternion.Inverse(t.rotation) * (position - t.position);
            HalfExtents(out float halfW, out float halfH);
            float nx, ny;
            if (orthographic)
            {
                nx = d.x / halfW;
                ny = d.y / halfH;
            }
            else
            {
                nx = d.x / (d.z * halfW);
                ny = d.y / (d.z * halfH);
            }
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, d.z);
        }

        /// <summary>A ray from the near plane through the pixel (x, y); z of the input is ignored.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            Quaternion rot = t.rotation;
            HalfExtents(out float halfW, out float halfH);
            float nx = Screen.width != 0 ? pos.x / Screen.width * 2f - 1f : 0f;
            float ny = Screen.height != 0 ? pos.y / Screen.height * 2f - 1f : 0f;
            if (orthographic)
            {
                Vector3 o = t.position + rot * new Vector3(nx * halfW, ny * halfH, nearClipPlane);
                return new Ray(o, rot * Vector3.forward);
            }
            Vector3 dirCam = new Vector3(nx * halfW, ny * halfH, 1f);
            Vector3 origin = t.position + rot * (dirCam * nearClipPlane);
            return new Ray(origin, (rot * dirCam).normalized);
        }
    }
}
