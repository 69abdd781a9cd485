/*
 * Makes a hair DynamicBone flutter while wind blows. WindStarted saves the bone's force and update
 * rate, then every frame sets a random force between minForce and maxForce along axis, turned into
 * world space by playerTrans. WindEnded stops this and restores the saved values.
 */
using UnityEngine;
using System.Collections;

public class WindReaction : MonoBehaviour
{
    public Transform playerTrans;
    public DynamicBone hairDynamicBone;
    public float minForce;
    public float maxForce;
    public Vector3 axis;
    private float origUpdateRate;
    private Vector3 origForce;

	// Use this for initialization
	void Start ()
    {
        // Without a bone nothing registers, so the wind notifications never reach this component.
        if (hairDynamicBone != null)
        {
            NotificationCenter.DefaultCenter.AddObserver(this, "WindStarted");
            NotificationCenter.DefaultCenter.AddObserver(this, "WindEnded");

            if (playerTrans == null)
            {
                playerTrans = transform;
            }
        }
    }

    IEnumerator ReactToWind()
    {
        hairDynamicBone.m_UpdateRate = 60;
        Vector3 theAxis = axis;

        if (playerTrans != null)
        {
            // The axis is converted once per gust, so turning the player mid-wind does not change
            // it.
            theAxis = playerTrans.TransformDirection(axis);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Hair force axis: " + theAxis);
        }

        while (true)
        {
            hairDynamicBone.m_Force = theAxis * (Random.Range(minForce, maxForce));
            yield return null;
        }
    }

    void WindStarted()
    {
        origForce = hairDynamicBone.m_Force;
        origUpdateRate = hairDynamicBone.m_UpdateRate;

        StopAllCoroutines();
        StartCoroutine(ReactToWind());
    }

    void WindEnded()
    {
        StopAllCoroutines();
        hairDynamicBone.m_Force = origForce;
        hairDynamicBone.m_UpdateRate = origUpdateRate;
    }
}
