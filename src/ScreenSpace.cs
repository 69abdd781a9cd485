/*
 * Caches the screen size and an HD flag for UI layout, and converts between pixels, screen
 * fractions and world units of an orthographic UI camera. The static constructor fills the cache
 * once. GetPosition and GetScreenToWorldRatio refresh width and height first, and GetWorldWidth
 * and GetWorldHeight refresh them through that ratio call. GetScreenRatio reads the cached values
 * as they stand.
 */
using UnityEngine;

public static class ScreenSpace
{
    public static bool isHD = false;
    public static int width;
    public static int height;
    public static int pixelsToUnits = 320;

    static ScreenSpace()
    {
        SetDimensions();
    }

    static void SetDimensions()
    {
        width = Screen.width;
        height = Screen.height;

        // A zero size returns before the HD test; isHD is only ever set to true, never back to
        // false.
        if (width == 0 || height == 0)
        {
            return;
        }

        if (Screen.dpi > 200 || width >= 640)
        {
            isHD = true;
        }
    }

    public static Vector2 CheckForHD(Vector2 pixels)
    {
        if (isHD)
        {
            return pixels * 2;
        }
        return pixels;
    }

    public static Vector2 CheckForHD(float x, float y)
    {
        if (isHD)
        {
            return new Vector2(x * 2, y * 2);
        }
        return new Vector2(x, y);
    }

    public static Vector2 GetPosition(float x, float y)
    {
        SetDimensions();
        return new Vector2(Mathf.Round(width * x), Mathf.Round(height * y));
    }

    public static Vector2 GetPosition(Vector2 percent)
    {
        SetDimensions();
        return new Vector2(Mathf.Round(width * percent.x), Mathf.Round(height * percent.y));
    }

    public static float GetScreenToWorldRatio(Camera cam = null)
    {
        if (cam == null)
        {

            GameObject camObj = GameObject.FindGameObjectWithTag("UICamera");
            if (camObj == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("No camera tagged with \"UICamera\" tag is present in the scene.");
                }
                return 0;
            }

            cam = camObj.GetComponent<Camera>();
            if (cam == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("No camera component was found on object tagged with \"UICamera\".");
                }
                return 0;
            }
        }

        SetDimensions();

        // This gives pixels per world unit for an orthographic camera: 720 pixels of height with
        // orthographicSize 5 gives 72.
        return height / (cam.orthographicSize * 2);
    }

    public static float GetWorldHeight(Camera cam = null)
    {

        float screenToWorldRatio = GetScreenToWorldRatio(cam);
        // Dividing pixels by the ratio gives world size: 720 / 72 is 10 units high and 1280 / 72
        // about 17.8 wide. A ratio of 0 from a missing camera gives 0.
        if (screenToWorldRatio <= 0)
        {
            return 0;
        }
        return height / screenToWorldRatio;
    }

    public static float GetWorldWidth(Camera cam = null)
    {

        float screenToWorldRatio = GetScreenToWorldRatio(cam);
        if (screenToWorldRatio <= 0)
        {
            return 0;
        }
        return width / screenToWorldRatio;
    }

    public static Vector2 GetScreenPosition(Camera cam, Vector3 worldPosition)
    {
        // The z depth from WorldToScreenPoint is dropped when the Vector3 converts to Vector2.
        return cam.WorldToScreenPoint(worldPosition);
    }

    public static float GetScreenRatio()
    {
        return (float)width / (float)height;
    }
}
