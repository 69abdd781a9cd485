/*
 * Pulls nearby pickups toward this object. Every checkInterval seconds it finds colliders in
 * layerMask within pullRadius, points each one's MoveToCharacter at this transform, enables it,
 * moves its object to layer 0 and plays a sound. stars counts collected points from startStarCount
 * through AddStar, and GetScore can read or reset it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Vacuum : MonoBehaviour
{
    public LayerMask layerMask = 0;
    public float pullRadius = 0f;
    public float checkInterval = 0.033f;
    public int startStarCount = 0;
    public int stars = 0;
    public Animator animator;

    private float timeSinceLastCheck = 0f;
    /// <summary>
    /// Fixed buffer, so one check handles at most 32 colliders.
    /// </summary>
    private Collider[] hitColliders = new Collider[32];

    void OnEnable()
    {
        // Starting at the full interval makes the first Update check at once.
        timeSinceLastCheck = checkInterval;
        stars = startStarCount;
    }

    void Update()
    {
        if (timeSinceLastCheck >= checkInterval)
        {
            int colliderCount = Physics.OverlapSphereNonAlloc(transform.position, pullRadius, hitColliders, layerMask);
            for (int i = 0; i < colliderCount; i++)
            {
                MoveToCharacter mover = hitColliders[i].GetComponent<MoveToCharacter>();

                if (mover != null)
                {
                    mover.character = transform;
                    if (!mover.enabled)
                    {
                        mover.enabled = true;
                    }

                    // Moving the object to layer 0 stops later checks from finding it again,
                    // provided layerMask excludes that layer.
                    hitColliders[i].gameObject.layer = 0;

                    if (MasterAudio.SoundsReady)
                    {
                        MasterAudio.PlaySound3DAtTransformAndForget("getSuckedIn", transform);
                    }
                }
            }

            timeSinceLastCheck = 0f;
        }
        else
        {
            timeSinceLastCheck += Time.deltaTime;
        }
    }

    public void AddStar(int points = 1)
    {
        stars += points;

        if (animator != null)
        {
            animator.SetTrigger(HashIDs.pullStar);
        }
    }

    /// <summary>
    /// With reset, returns the count and restores startStarCount.
    /// </summary>
    public int GetScore(bool reset = false)
    {
        if (reset)
        {
            int theStars = stars;
            stars = startStarCount;
            return theStars;
        }

        return stars;
    }
}
