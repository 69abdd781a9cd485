/*
 * Adds a Camera extension returning its six frustum planes from GeometryUtility.
 */
using UnityEngine;

public static class CameraExtensions
{
    public static Plane[] GetFrustumPlanes(this Camera camera)
    {
        return GeometryUtility.CalculateFrustumPlanes(camera);
    }
}
