/*
 * Logs, every frame, the object's right axis beside a normalized vector derived from its z
 * rotation.
 */
using UnityEngine;

public class Test : MonoBehaviour
{
    void Awake()
    {
    }

    void Update()
    {
        Debug.Log("forward: " + transform.right + " tangent: " + new Vector3(1, Mathf.Atan(Mathf.Deg2Rad * transform.eulerAngles.z)).normalized);
    }
}
