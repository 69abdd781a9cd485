/*
 * Freezes the view behind a window by capturing the given cameras into a texture and showing it on
 * a quad parented to the UI camera. ShowCapture builds the quad on first use and captures at full
 * scale, or at 0.0625 scale followed by a blur. It then either fades the quad in or disables the
 * captured cameras. Each window passed in is recorded, and HideCapture hides the quad, re-enables
 * the cameras and drops the texture only once no recorded window remains. The texture and fade
 * color go on the shared material, so every renderer using that material shows them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenCapture : Singlet<ScreenCapture>
{
    public Camera uiCam;

    public Material material;
    public int blurRadius = 3;
    public int blurIterations = 1;
    public bool fadeIn = false;
    public float fadeDuration;
    public bool blur = false;

    public GameObject imagePlane;

    /// <summary>
    /// These cameras are captured and toggled; when the array is empty at show time, the main
    /// camera is used.
    /// </summary>
    public Camera[] cams;

    public Transform foregroundObject;

    public bool disableOtherCams = true;


    Transform imagePlaneTrans;
    Texture2D tex;

    /// <summary>
    /// Windows holding the capture open; a window is never added twice, so one HideCapture(window)
    /// releases it.
    /// </summary>
    List<GameObject> connectedWindows = new List<GameObject>();

    void Awake()
    {
        if (uiCam == null)
        {
            GameObject uiCamObj = GameObject.FindGameObjectWithTag("UICamera");
            if (uiCamObj != null)
            {
                uiCam = uiCamObj.GetComponent<Camera>();
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Couldn't find UI Camera");
                }
                return;
            }
        }
    }

    public void ShowCapture(GameObject window = null)
    {
        if (imagePlane == null)
        {
            float width = ScreenSpace.GetWorldWidth(uiCam);
            float height = ScreenSpace.GetWorldHeight(uiCam);

            // A zero size comes back when no UI camera was found or the screen size is zero, and
            // then nothing is captured or shown.
            if (width == 0 || height == 0)
            {
                return;
            }
            imagePlane = Utils.CreateQuad(width, height);
            imagePlane.layer = Layers.UI;
            imagePlaneTrans = imagePlane.transform;
            imagePlaneTrans.parent = uiCam.transform;
            imagePlane.GetComponent<Renderer>().sharedMaterial = material;
        }
        else
        {
            imagePlane.SetActive(true);
            imagePlaneTrans = imagePlane.transform;
        }
        // Placed halfway to the far clip plane so it stays within the camera's range; the
        // ShowCapture(z, window) overload moves it afterwards through SetZPlane.
        imagePlaneTrans.localPosition = new Vector3(0, 0, uiCam.farClipPlane / 2);



        if (cams == null || cams.Length == 0)
        {
            cams = new Camera[] { Camera.main };
        }
        if (blur)
        {
            tex = BlurImage.FastBlur(Utils.CaptureScreen(cams, .0625f), blurRadius, blurIterations);

        }
        else
        {
            tex = Utils.CaptureScreen(cams, 1f);
        }

        // Save the grab as our image
        imagePlane.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;

        // With fading on, disabling the cameras is left to FadeIn, which does it only after the
        // fade ends and only if the capture is still showing.
        if (fadeIn)
        {
            StartCoroutine(FadeIn());
        }
        else if (disableOtherCams)
        {
            foreach (Camera cam in cams)
            {
                cam.enabled = false;
            }
        }
        if (window != null && !connectedWindows.Contains(window))
        {
            connectedWindows.Add(window);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Show Capture - showing: " + isShowing.ToString() + " count: " + connectedWindows.Count.ToString());
        }
    }

    public void ShowCapture(float z, GameObject window = null)
    {
        ShowCapture(window);
        SetZPlane(z);
    }
    public void SetZPlane(float z)
    {
        if (imagePlaneTrans != null)
        {
            imagePlaneTrans.localPosition = new Vector3(0, 0, z);
        }
    }
    public float GetZPlane()
    {
        if (imagePlaneTrans != null)
        {
            return imagePlaneTrans.localPosition.z;
        }
        return 0;
    }

    public void HideCapture(bool removeAllWindows = false)
    {
        if (removeAllWindows)
        {
            connectedWindows.Clear();
        }
        // Passing null resolves to the GameObject overload, so no particular window is released
        // and the quad hides only if the list is now empty.
        HideCapture(null);
    }

    public void HideCapture(GameObject window)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Hide Capture - currently showing: " + isShowing.ToString());
        }
        if (isShowing)
        {
            if (window != null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("remove window: " + window.name);
                }
                connectedWindows.Remove(window);
            }
            if (connectedWindows.Count == 0)
            {
                imagePlane.SetActive(false);
                if (disableOtherCams)
                {
                    foreach (Camera cam in cams)
                    {
                        cam.enabled = true;
                    }
                }
                imagePlane.GetComponent<Renderer>().sharedMaterial.mainTexture = null;
                tex = null;
            }
        }
        else
        {
            // With the quad already hidden, recorded windows are discarded so a later show starts
            // from an empty list.
            if (connectedWindows.Count != 0)
            {
                connectedWindows.Clear();
            }
        }
    }
    IEnumerator FadeIn()
    {
        Material mat = imagePlane.GetComponent<Renderer>().sharedMaterial;
        Color col = mat.color;

        float t = 0.0f;

        // Alpha rises by deltaTime / fadeDuration per frame; with fadeDuration 0.5 the fade takes
        // about half a second, and with 0 the factor is infinite so the loop ends after one frame.
        float factor = 1.0f / fadeDuration;

        if (Debug.isDebugBuild)
        {
            Debug.Log("FadeIn");
        }

        while (t < 1.0f)
        {
            mat.color = new Color(col.r, col.g, col.b, t);
            t += Time.deltaTime * factor;
            yield return null;
        }
        mat.color = new Color(col.r, col.g, col.b, 1);

        if (disableOtherCams && isShowing)
        {
            foreach (Camera cam in cams)
            {
                cam.enabled = false;
            }
        }
    }

    public void SetCamera(Camera theCamera)
    {
        cams = new Camera[] { theCamera };
    }
    public void SetCamera(Camera[] theCameras)
    {
        cams = theCameras;
    }

    public bool isShowing
    {
        get
        {
            if (imagePlane != null)
            {
                return imagePlane.activeSelf;
            }
            return false;
        }
    }
}
