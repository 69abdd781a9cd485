/*
 * Moves a GameObject or Transform to a point on screen, given as one of nine anchors plus a pixel
 * offset and converted to world space through a camera. Each public overload only fills in
 * defaults (main camera, zero offset, zero z offset) and forwards to DoScreenPlacement, which does
 * the conversion.
 */
using UnityEngine;

public static class ScreenPlacementExtension
{
    public static void ScreenPlacement(this GameObject target, ScreenPosition position)
    {
        DoScreenPlacement(target.transform, position, Vector2.zero, 0f, Camera.main);
    }

    public static void ScreenPlacement(this GameObject target, ScreenPosition position, Camera renderingCamera)
    {
        DoScreenPlacement(target.transform, position, Vector2.zero, 0f, renderingCamera);
    }

    public static void ScreenPlacement(this GameObject target, ScreenPosition position, Vector2 pixelsFromEdge, float zOffset = 0f)
    {
        DoScreenPlacement(target.transform, position, pixelsFromEdge, zOffset, Camera.main);
    }

    public static void ScreenPlacement(this GameObject target, ScreenPosition position, Vector2 pixelsFromEdge, Camera renderingCamera)
    {
        DoScreenPlacement(target.transform, position, pixelsFromEdge, 0f, renderingCamera);
    }

    public static void ScreenPlacement(this GameObject target, ScreenPosition position, Vector2 pixelsFromEdge, float zOffset, Camera renderingCamera)
    {
        DoScreenPlacement(target.transform, position, pixelsFromEdge, zOffset, renderingCamera);
    }

    /// <summary>
    /// The Transform overloads read target.transform, which is the same Transform.
    /// </summary>
    public static void ScreenPlacement(this Transform target, ScreenPosition position)
    {
        DoScreenPlacement(target.transform, position, Vector2.zero, 0f, Camera.main);
    }

    public static void ScreenPlacement(this Transform target, ScreenPosition position, Camera renderingCamera)
    {
        DoScreenPlacement(target.transform, position, Vector2.zero, 0f, renderingCamera);
    }

    public static void ScreenPlacement(this Transform target, ScreenPosition position, Vector2 pixelsFromEdge, float zOffset = 0f)
    {
        DoScreenPlacement(target.transform, position, pixelsFromEdge, zOffset, Camera.main);
    }

    public static void ScreenPlacement(this Transform target, ScreenPosition position, Vector2 pixelsFromEdge, Camera renderingCamera)
    {
        DoScreenPlacement(target.transform, position, pixelsFromEdge, 0f, renderingCamera);
    }

    public static void ScreenPlacement(this Transform target, ScreenPosition position, Vector2 pixelsFromEdge, float zOffset, Camera renderingCamera)
    {
        DoScreenPlacement(target.transform, position, pixelsFromEdge, zOffset, renderingCamera);
    }

    /// <summary>
    /// Offsets push inward from the chosen edges. X is added in the left and middle columns and
    /// subtracted in the right one. Y is subtracted in the top and middle rows and added in the
    /// bottom row, so in the middle row a positive y moves the point down.
    /// </summary>
    static void DoScreenPlacement(this Transform target, ScreenPosition position, Vector2 pixelsFromEdge, float zOffset, Camera renderingCamera)
    {
        Vector3 worldPosition = Vector3.zero;

        // ScreenToWorldPoint reads z as the distance in world units in front of the camera, so
        // objects sit 4 units away plus zOffset.
        float zPos = 4 + zOffset;

        // UpperLeft UpperMiddle UpperRight (Top)
        // Left Middle Right (Middle)
        // LowerLeft LowerMiddle LowerRight (Bottom)

        switch (position)
        {
            case ScreenPosition.UpperLeft:
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(pixelsFromEdge.x, Screen.height - pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.UpperMiddle:
                // Screen.width / 2 is integer division, so an odd width such as 1365 gives a
                // centre of 682.
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2 + pixelsFromEdge.x, Screen.height - pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.UpperRight:
                // For example, UpperRight with offset (20, 10) on a 1280x720 screen converts
                // screen point (1260, 710, 4 + zOffset).
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(Screen.width - pixelsFromEdge.x, Screen.height - pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.Left:
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(pixelsFromEdge.x, Screen.height / 2 - pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.Middle:
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2 + pixelsFromEdge.x, Screen.height / 2 - pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.Right:
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(Screen.width - pixelsFromEdge.x, Screen.height / 2 - pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.LowerLeft:
                // The bottom row uses y directly because screen y is zero at the bottom edge.
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(pixelsFromEdge.x, pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.LowerMiddle:
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2 + pixelsFromEdge.x, pixelsFromEdge.y, zPos));
                break;
            case ScreenPosition.LowerRight:
                worldPosition = renderingCamera.ScreenToWorldPoint(new Vector3(Screen.width - pixelsFromEdge.x, pixelsFromEdge.y, zPos));
                break;
        }

        // A position value that matches no case leaves worldPosition at zero, so the object moves
        // to the world origin.
        target.transform.position = worldPosition;
    }
}
