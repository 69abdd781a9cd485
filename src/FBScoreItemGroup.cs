/*
 * Pairs a Transform with an FBScoreItem; the parameterless constructor leaves both null.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBScoreItemGroup
{
    public Transform theItem;
    public FBScoreItem fbScoreItem;

    public FBScoreItemGroup()
    {
        this.theItem = null;
        this.fbScoreItem = null;
    }

    public FBScoreItemGroup(Transform item, FBScoreItem fbItem)
    {
        this.theItem = item;
        this.fbScoreItem = fbItem;
    }
}
