// Stand-in of the Unity engine's Camera and Canvas. There is no renderer: a camera keeps its values
// and projects points; a Canvas marks what the screen shows (EngineHost.ScreenTexts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera: perspective projection from its Transform.</summary>
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();

        /// <summary>Vertical field of view in degrees.</summary>
        private const float FieldOfView = 60;

        private bool customProjection;
        private Matrix4x4 projection;

        /// <summary>Registers the camera for Camera.main.</summary>
        public Camera()
        {
            all.Add(this);
        }

        /// <summary>The enabled camera, active in the scene, tagged "MainCamera".</summary>
        public static Camera main => all.Find(c => c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");

        /// <summary>Distance of the near clipping plane.</summary>
        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>Distance of the far clipping plane.</summary>
        public float farClipPlane { get; set; } = 1000;

        /// <summary>Replaces the perspective projection (OpenGL style, camera looking down -z).</summary>
        public Matrix4x4 projectionMatrix
        {
            set
            {
                projection = value;
                customProjection = true;
            }
        }

        /// <summary>The point in viewport space: (0,0) lower left to (1,1) upper right; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x, y;
            if (customProjection)
            {
                Vector4 clip = projection * new Vector4(p.x, p.y, -p.z, 1);
                x = clip.x / clip.w;
                y = clip.y / clip.w;
            }
            else
            {
                float f = 1 / (float)Math.Tan(FieldOfView * Math.PI / 360);
                x = p.x * f * Screen.height / Screen.width / p.z;
                y = p.y * f / p.z;
            }
            return new Vector3((x + 1) / 2, (y + 1) / 2, p.z);
        }
    }

    /// <summary>Root of UI elements; disabling it hides what is under it.</summary>
    public class Canvas : Behaviour
    {
    }
}
