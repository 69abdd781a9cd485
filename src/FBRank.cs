/*
 * Shows the player's rank among friends on a menu, using the saved opt-in flags to choose between
 * a rank display and the join or login buttons. When the player has opted in, it logs in through
 * FBManager. Once scores load, it shows the live rank, or the last saved rank when not logged in,
 * with a trophy in place of rank 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class FBRank : MonoBehaviour
{
	public GameObject joinButton;
	public GameObject loginButton;
	public GameObject rankLabel;
	public GameObject rankValue;
	public GameObject trophy;

	void OnEnable()
	{
		// With the friends feature off, every element is hidden and no login starts.
		if(!GameParameters.Instance.menuFriendsActive)
		{
			if(rankLabel != null) rankLabel.SetActive(false);
			if(rankValue != null) rankValue.SetActive(false);
			if(joinButton != null) joinButton.SetActive(false);
			if(loginButton != null) loginButton.SetActive(false);
			if(trophy != null) trophy.SetActive(false);
			return;
		}
			
		bool usingFB = PreviewLabs.PlayerPrefs.GetBool("useFacebook");
		bool starsGranted = PreviewLabs.PlayerPrefs.GetBool("faceBookStarsGranted");

		if(rankLabel != null) rankLabel.SetActive(true);
		if(rankValue != null) rankValue.SetActive(usingFB);
		if(joinButton != null) joinButton.SetActive(!usingFB && !starsGranted);
		if(loginButton != null) loginButton.SetActive(!usingFB && starsGranted);
		if(trophy != null) trophy.SetActive(false);

		GetRank();
	}


	public void GetRank()
	{
		if(!PreviewLabs.PlayerPrefs.GetBool("useFacebook"))
			return;

		FBInit();
	}


	public void FBInit()
	{
		Singlet<FBManager>.Instance.OnScoreLoaded -= ShowRank;
		Singlet<FBManager>.Instance.OnScoreLoaded += ShowRank;

		Singlet<FBManager>.Instance.Login();
	}


	/// <summary>
	/// A rank of 1 shows the trophy when one is assigned; any other rank is written as a number.
	/// </summary>
	private void ShowRank(bool success=true)
	{
		Singlet<FBManager>.Instance.OnScoreLoaded -= ShowRank;

		int rank = 0;

		if(FB.IsLoggedIn)
		{
			if(joinButton != null) joinButton.SetActive(false);
			if(loginButton != null) loginButton.SetActive(false);

			rank = GetFBRank();
		}
		else
		{
			rank = PreviewLabs.PlayerPrefs.GetInt("lastFacebookRank");
		}

		if(rank == 1 && trophy != null)
		{
			if(rankLabel != null) rankLabel.SetActive(true);
			if(rankValue != null) rankValue.SetActive(false);
			trophy.SetActive(true);
		}
		else if(rankValue != null)
		{
			if(trophy != null) trophy.SetActive(false);

			if(rankLabel != null) rankLabel.SetActive(true);
			rankValue.SetActive(true);
			rankValue.GetComponent<Text>().text = rank.ToString();
		}
	}


	/// <summary>
	/// The rank is 1 plus the number of users enumerated before the signed-in user, and it is saved
	/// for offline display. If the user is absent, the result is one past the table size and
	/// nothing is saved.
	/// </summary>
	private int GetFBRank()
	{
		int rank = 1;
		FBManager fbManager = Singlet<FBManager>.Instance;
		foreach(var item in fbManager.users)
		{
			if(item.Key == fbManager.userID)
			{
				PreviewLabs.PlayerPrefs.SetInt("lastFacebookRank", rank);
				break;
			}
			rank++;
		}

		return rank;
	}

}
