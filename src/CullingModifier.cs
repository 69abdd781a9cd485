/*
 * Changes culling for the child camera only: before culling it scales fieldOfView by fovFactor and
 * skews the projection, and before rendering it restores the saved field of view and resets the
 * projection. The handlers hook the global Camera callbacks while the component is enabled and
 * ignore every other camera.
 */
using UnityEngine;

public class CullingModifier : MonoBehaviour
{
    private Camera cam;
    private float fov;
    public float fovFactor = 1f;
    public float horizontalObliqueness = 0.0f;
    public float verticalObliqueness = 0.0f;

    private void Awake()
    {
        cam = GetComponentInChildren<Camera>();
    }

    private void OnEnable()
    {
        Camera.onPreCull += OnPreCullHandler;
        Camera.onPreRender += OnPreRenderHandler;
    }

    private void OnDisable()
    {
        Camera.onPreCull -= OnPreCullHandler;
        Camera.onPreRender -= OnPreRenderHandler;
    }

    private void Update()
    {
    }

    public void SetFrustumObliqueness(float horizObl, float vertObl)
    {
        Matrix4x4 proj = cam.projectionMatrix;
        proj[0, 2] = horizObl;
        proj[1, 2] = vertObl;
        cam.projectionMatrix = proj;
    }

    public void OnPreCullHandler(Camera cam)
    {
        if (this.cam == cam)
        {
            // fov is saved so that OnPreRenderHandler can restore it; 60 with a factor of 1.2
            // culls at 72 and renders at 60.
            fov = this.cam.fieldOfView;
            this.cam.fieldOfView = fov * fovFactor;

            SetFrustumObliqueness(horizontalObliqueness, verticalObliqueness);
        }
    }

    public void OnPreRenderHandler(Camera cam)
    {
        if (this.cam == cam)
        {
            SetFrustumObliqueness(0f, 0f);
            this.cam.fieldOfView = fov;
            this.cam.ResetProjectionMatrix();
        }
    }
}
