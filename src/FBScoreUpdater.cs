/*
 * Posts the user's score at start, but only when the friends menu and Facebook use are both
 * enabled.
 */
using UnityEngine;

public class FBScoreUpdater : MonoBehaviour
{
    private void Start()
    {
        if (!GameParameters.Instance.menuFriendsActive || 
            !PreviewLabs.PlayerPrefs.GetBool("useFacebook", false))
            return;

        Singlet<FBManager>.Instance.PostUserScore();
    }
}
