/*
 * Keeps a RectTransform pinned to a followed object each frame by setting both anchors to that
 * object's offset position in main-camera viewport coordinates (0 to 1).
 */
using UnityEngine;

public class ScreenAlign : MonoBehaviour
{

    public Transform objectToFollow;
    public Vector3 offset3D;

    RectTransform trans;
    Camera uiCam;


    void Start()
    {
        uiCam = Camera.main;
        trans = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        trans.anchorMin = trans.anchorMax = uiCam.WorldToViewportPoint(objectToFollow.position + offset3D);
    }
}
