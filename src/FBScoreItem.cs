/*
 * Holds the UI fields and user ID for one score row.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBScoreItem : MonoBehaviour
{

	public string userID;
	public Text userRank;
	public Text userName;
	public Text userScore;
	public RawImage userImage;

}
