// Stand-in for UnityEngine.Camera and GeometryUtility: a plain projection from the transform, field of view or orthographic size over the screen; renders nothing (not Unity's code).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;

        private float fov = 60f;
        private float orthoSize = 5f;
        internal float nearClip = 0.3f;
        private float farClip = 1000f;
        private float? fixedAspect;
        private Matrix4x4? customProjection;
        private Rect viewport = new Rect(0f, 0f, 1f, 1f);

        // The first enabled camera, on an active object, tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float fieldOfView { get { return fov; } set { fov = value; } }
        public bool orthographic { get; set; }
        public float orthographicSize { get { return orthoSize; } set { orthoSize = value; } }
        public float farClipPlane { get { return farClip; } set { farClip = value; } }
        public RenderTexture targetTexture { get; set; }
        private Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(viewport.x * w, viewport.y * h, viewport.width * w, viewport.height * h);
            }
        }

        public float aspect
        {
            get
            {
                if (fixedAspect.HasValue)
                {
                    return fixedAspect.Value;
                }
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            // Once assigned, the aspect stays fixed for this camera. Nothing here does the job of
            // Unity's ResetAspect, which goes back to the ratio of the screen or target.
            set { fixedAspect = value; }
        }

        // Built from the settings until a script assigns one, which is then kept.
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue)
                {
                    return customProjection.Value;
                }
                Matrix4x4 m = new Matrix4x4();
                float depth = farClip - nearClip;
                if (orthographic)
                {
                    m[0, 0] = 1f / (orthoSize * aspect);
                    m[1, 1] = 1f / orthoSize;
                    m[2, 2] = -2f / depth;
                    m[2, 3] = -(farClip + nearClip) / depth;
                    m[3, 3] = 1f;
                }
                else
                {
                    float f = 1f / (float)Math.Tan(fov * 0.5f * Mathf.Deg2Rad);
                    m[0, 0] = f / aspect;
                    m[1, 1] = f;
                    m[2, 2] = -(farClip + nearClip) / depth;
                    m[2, 3] = -2f * farClip * nearClip / depth;
                    m[3, 2] = -1f;
                }
                return m;
            }
            set { customProjection = value; }
        }

        // Back to the projection made from the field of view or orthographic size.
        public void ResetProjectionMatrix()
        {
            customProjection = null;
        }

        // Half the view's height at a distance along the view direction.
        private float HalfHeight(float distance)
        {
            return orthographic ? orthoSize : (float)Math.Tan(fov * 0.5f * Mathf.Deg2Rad) * distance;
        }

        /// <summary>
        /// This works from the transform, the field of view or size, and the aspect alone. A
        /// projectionMatrix assigned by a script therefore changes neither this nor the other point
        /// conversions and frustum planes built on it, while Unity's conversions go through the
        /// projection matrix.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeight(local.z);
            if (Math.Abs(halfH) < 1e-6f)
            {
                halfH = 1e-6f;
            }
            return new Vector3(0.5f + local.x / (2f * halfH * aspect), 0.5f + local.y / (2f * halfH), local.z);
        }

        internal Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfH * aspect, (position.y - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect p = pixelRect;
            float vx = p.width > 0f ? (position.x - p.x) / p.width : 0f;
            float vy = p.height > 0f ? (position.y - p.y) / p.height : 0f;
            return ViewportToWorldPoint(new Vector3(vx, vy, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClip));
            Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        // Draws nothing; the callbacks a render would call still run.
        public void Render()
        {
            if (onPreCull != null)
            {
                onPreCull(this);
            }
            if (onPreRender != null)
            {
                onPreRender(this);
            }
        }
    }

    public sealed class GeometryUtility
    {
        // Left, right, bottom, top, near and far planes, normals pointing into the view.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 forward = t.forward;
            Vector3 near = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, camera.nearClip));
            Vector3 far = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, camera.farClipPlane));
            Vector3 bl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.farClipPlane));
            Vector3 br = camera.ViewportToWorldPoint(new Vector3(1f, 0f, camera.farClipPlane));
            Vector3 tl = camera.ViewportToWorldPoint(new Vector3(0f, 1f, camera.farClipPlane));
            Vector3 tr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.farClipPlane));
            Vector3 nbl = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.nearClip));
            Vector3 ntr = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.nearClip));
            Plane[] planes = new Plane[6];
            planes[0] = Side(nbl, bl, tl, near, far);
            planes[1] = Side(ntr, tr, br, near, far);
            planes[2] = Side(nbl, br, bl, near, far);
            planes[3] = Side(ntr, tl, tr, near, far);
            planes[4] = new Plane(forward, near);
            planes[5] = new Plane(-forward, far);
            return planes;
        }

        // The plane through three points, turned so that the view's centre line is on its positive side.
        private static Plane Side(Vector3 a, Vector3 b, Vector3 c, Vector3 near, Vector3 far)
        {
            Plane plane = new Plane(Vector3.Cross(b - a, c - a), a);
            Vector3 inside = (near + far) * 0.5f;
            if (plane.GetDistanceToPoint(inside) < 0f)
            {
                plane = new Plane(-plane.normal, a);
            }
            return plane;
        }

        // True unless the box lies wholly behind one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 far = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
                if (plane.GetDistanceToPoint(far) < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
