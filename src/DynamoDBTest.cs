/*
 * On Start, logs two messages in debug builds only and does nothing else.
 */
using UnityEngine;

public class DynamoDBTest : MonoBehaviour {
    void Start()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("starting upload");
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("upload done");
        }
    }
}
