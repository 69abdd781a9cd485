/*
 * Each LateUpdate, copies the driver's world position and/or rotation, each plus an offset, onto
 * this object.
 */
using UnityEngine;

public class TransformConstraint : MonoBehaviour
{
    public Transform driver;
    public bool constrainTranslate;
    public Vector3 translateOffset;
    public bool constrainRotate;
    public Vector3 rotateOffset;

    private Transform driven;

	// Use this for initialization
	void Start ()
    {
        driven = transform;
    }
	
	void LateUpdate ()
    {
	    if (constrainTranslate)
        {
            driven.position = driver.position + translateOffset;
        }

        if (constrainRotate)
        {
            // The offset is added in Euler degrees before conversion, e.g. driver (0, 30, 0) plus
            // offset (0, 90, 0) gives (0, 120, 0).
            driven.rotation = Quaternion.Euler(driver.rotation.eulerAngles + rotateOffset);
        }
	}
}
