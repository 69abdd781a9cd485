/*
 * Caches its GameObject and Transform in Awake unless they were assigned, and gives an identifier
 * for the prefab it was made from.
 */
using UnityEngine;
using System;

public class Instancable : MonoBehaviour
{
    public GameObject go;
    public Transform transform;

    public int prefabID;

    public Action OnInit;

    // Use this for initialization
    virtual protected void Awake()
    {
        if (go == null)
        {
            go = gameObject;
        }

        if (transform == null)
        {
            transform = go.transform;
        }
    }

    public int GetPrefabID()
    {
        // A prefabID of 0 counts as unset, and the instance ID is used instead.
        if (prefabID != 0)
        {
            return prefabID;
        }

        return GetInstanceID();
    }
}
