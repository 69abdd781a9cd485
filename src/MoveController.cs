/*
 * Moves the object each frame from the horizontal and vertical input axes, along its own local
 * directions, at MoveSpeed units per second.
 */
using UnityEngine;

public class MoveController : MonoBehaviour
{
    public float MoveSpeed = 10;
    public Vector3 MoveDirection = Vector3.zero;

    private void Update()
    {
        MoveDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        MoveDirection = transform.TransformDirection(MoveDirection);
        MoveDirection *= MoveSpeed * Time.deltaTime;

        transform.position += MoveDirection;
    }
}
