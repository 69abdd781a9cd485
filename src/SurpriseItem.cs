/*
 * A serializable data holder for one surprise entry: object, weight, level, description, credit
 * settings and destination. It has no behaviour.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class SurpriseItem
{
    public GameObject item;
    public int weight;
    public int activeLevel;

    public String description;

    public DataStorageType creditType;
    public String creditField;
    public float creditAmount;

    public Vector3 destinationPoint;
}
