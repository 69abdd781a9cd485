// Stand-in for the DynamicBone script: keeps the force and update rate the game sets; simulates no bones (not the vendor's code).
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public float m_UpdateRate = 60f;
    public Vector3 m_Force = Vector3.zero;
}
