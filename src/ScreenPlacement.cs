/*
 * Places this object at a screen anchor plus an offset through the ScreenPlacement extension, once
 * in Awake and again every frame while alignEveryFrame is set.
 */
using UnityEngine;

public class ScreenPlacement : MonoBehaviour
{

    public bool alignEveryFrame = true;

    protected new Transform transform;
    public ScreenPosition position;
    public ScreenPlacementType offsetType;
    public Vector2 offset;
    public float zOffset;

    public Camera renderingCamera;

    void Awake()
    {
        transform = gameObject.transform;

        if (renderingCamera == null)
        {
            renderingCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        }
        Align();
    }

    void OnEnable()
    {
        if (renderingCamera == null)
        {
            renderingCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        }
    }

    void Update()
    {
        if (alignEveryFrame)
        {
            Align();
        }
    }

    public void Align()
    {
        // Percent offsets are screen fractions turned into pixels, for example (0.1, 0.05) on
        // 1280x720 gives (128, 36). Other offsets are pixels, doubled on HD screens.
        if (offsetType == ScreenPlacementType.Percent)
        {
            transform.ScreenPlacement(position, ScreenSpace.GetPosition(offset), zOffset, renderingCamera);
        }
        else
        {
            transform.ScreenPlacement(position, ScreenSpace.CheckForHD(offset), zOffset, renderingCamera);
        }
    }
}
