/*
 * Rotates the object from mouse movement, by default only while the left button is held. X input
 * adds yaw to the current local angle. Y input accumulates a pitch in rotationY, clamped to
 * minimumY..maximumY and applied as a negative X rotation, so moving the mouse up tilts the view
 * up.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : MonoBehaviour
{
    public enum RotationAxes
    {
        MouseXAndY = 0,
        MouseX = 1,
        MouseY = 2
    }

    public RotationAxes axes = RotationAxes.MouseXAndY;
    public bool rotateOnMouseButton = true;
    public float sensitivityX = 15F;
    public float sensitivityY = 15F;

    public float minimumX = -360F;
    public float maximumX = 360F;

    public float minimumY = -60F;
    public float maximumY = 60F;

    float rotationY = 0F;

    void Update()
    {
        if (rotateOnMouseButton && !Input.GetMouseButton(0))
        {
            return;
        }

        if (axes == RotationAxes.MouseXAndY)
        {
            // Yaw is read back from the transform and wraps freely; pitch is tracked in its own
            // field because localEulerAngles.x reports -10 as 350, which would defeat the clamp.
            float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;

            rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
        }
        else if (axes == RotationAxes.MouseX)
        {
            // MouseX mode rotates relative to the current orientation, with no clamp.
            transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
        }
        else
        {
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
        }
    }

    void Start()
    {
        // Make the rigid body not change rotation
        if (GetComponent<Rigidbody>())
        {
            // freezeRotation keeps physics from changing the rotation set here.
            GetComponent<Rigidbody>().freezeRotation = true;
        }
    }
}
