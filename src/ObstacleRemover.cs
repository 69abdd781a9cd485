/*
 * Trigger that, when a collider tagged DeathCollider enters, passes that collider's root transform
 * to the ObstacleManager found by tag in Start for removal.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObstacleRemover : MonoBehaviour
{
    ObstacleManager obstacleManager;
    void Start()
    {
        obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("DeathCollider"))
        {
            if (Debug.isDebugBuild) Debug.Log("Removing: " + col.transform.root);
            obstacleManager.Remove(col.transform.root);
        }
    }
}
