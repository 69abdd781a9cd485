/*
 * Signs the player in to Twitter with PIN-based OAuth and posts tweets through Twitter.API
 * coroutines. Authenticate first tries the credentials saved in PreviewLabs.PlayerPrefs. If a
 * required value is empty, it asks for a request token, and OnRequestTokenCallback keeps that
 * token and opens the authorization page. The player then passes the PIN shown there to EnterPin.
 * Its callback stores the access token in memory and in PlayerPrefs, so later sessions skip the
 * web step. PostTweet signs with whatever access token response is held.
 */
using UnityEngine;

using System.Text;
using System.Security.Cryptography;
using System.Security;

public class TwitterManager : Singlet<TwitterManager>
{
	private const string CONSUMER_KEY 		= "YOUR_TWITTER_CONSUMER_KEY";
	private const string CONSUMER_SECRET 	= "YOUR_TWITTER_CONSUMER_SECRET";

	private const string PLAYER_PREFS_TWITTER_USER_ID 				= "TwitterUserID";			// This isn't absolutely necessary. It also can be used to get User's Profile Image - https://api.twitter.com/1/users/profile_image/[Screen Name].json?size=bigger
	private const string PLAYER_PREFS_TWITTER_USER_SCREEN_NAME 		= "TwitterUserScreenName";	// This is required to for API V 1.1 to post tweet. Just to be used as debug info.
	private const string PLAYER_PREFS_TWITTER_USER_TOKEN 			= "TwitterUserToken";		// OAuth Token - a.k.a User Token
	private const string PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET 	= "TwitterUserTokenSecret";	// OAuth Token Secret - a.k.a.User Token Secret
		
	/// <summary>
	/// Set only by a successful request-token callback. EnterPin needs its Token and does nothing
	/// until it exists.
	/// </summary>
	private Twitter.RequestTokenResponse m_RequestTokenResponse;
	/// <summary>
	/// Built by Authenticate from saved values and replaced after a successful access-token
	/// exchange. PostTweet signs requests with it.
	/// </summary>
	private Twitter.AccessTokenResponse m_AccessTokenResponse;

	//Reference: https://dev.twitter.com/docs/auth/implementing-sign-twitter

	public bool isAuthenticated { get; private set; }	
	
	public void Authenticate()
	{
		m_AccessTokenResponse = new Twitter.AccessTokenResponse();
		m_AccessTokenResponse.UserId 		= PreviewLabs.PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_ID);
		m_AccessTokenResponse.ScreenName 	= PreviewLabs.PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME);
		m_AccessTokenResponse.Token 		= PreviewLabs.PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN);
		m_AccessTokenResponse.TokenSecret 	= PreviewLabs.PlayerPrefs.GetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET);
		
		// UserId is not needed here. The screen name, token and token secret must all be non-empty
		// for the saved credentials to count.
		if(!string.IsNullOrEmpty(m_AccessTokenResponse.Token) && !string.IsNullOrEmpty(m_AccessTokenResponse.ScreenName) && !string.IsNullOrEmpty(m_AccessTokenResponse.Token) && !string.IsNullOrEmpty(m_AccessTokenResponse.TokenSecret))
		{
			isAuthenticated = true;	
            if (Debug.isDebugBuild)
            {
                string logMessage = "LoadTwitterUserInfo - succeeded";
                logMessage += "\n    UserId : " + m_AccessTokenResponse.UserId ;
                logMessage += "\n    ScreenName : " + m_AccessTokenResponse.ScreenName;
                Debug.Log(logMessage);
            }
		}
		else
		{
			isAuthenticated = false;
			// Starts the web sign-in. isAuthenticated stays false until OnAccessTokenCallback
			// succeeds.
			StartCoroutine(Twitter.API.GetRequestToken(CONSUMER_KEY, CONSUMER_SECRET, new Twitter.RequestTokenCallback(OnRequestTokenCallback)));
		}
	}
		
	public void EnterPin(string pin)
	{
		// With no request token from an earlier Authenticate, the PIN is ignored and no callback
		// runs.
		if(m_RequestTokenResponse != null && !string.IsNullOrEmpty(m_RequestTokenResponse.Token))
		{
			StartCoroutine( Twitter.API.GetAccessToken(CONSUMER_KEY, CONSUMER_SECRET, m_RequestTokenResponse.Token, pin, new Twitter.AccessTokenCallback(OnAccessTokenCallback)) );
		}
	}

	public void PostTweet(string tweet)
	{
		// Checks only that a response object exists, not isAuthenticated. Authenticate creates one
		// on every call, so this check passes after it even when the saved values were empty.
		if (m_AccessTokenResponse != null) {
			StartCoroutine(Twitter.API.PostTweet(tweet, CONSUMER_KEY, CONSUMER_SECRET, m_AccessTokenResponse, new Twitter.PostTweetCallback(OnPostTweet)));
		}
	}

	private void OnRequestTokenCallback(bool success, Twitter.RequestTokenResponse response)
	{
		if (success)
		{
            if (Debug.isDebugBuild)
            {
                string logMessage = "OnRequestTokenCallback - succeeded";
                Debug.Log(logMessage);
            }

			// Kept for EnterPin, which trades this token plus the PIN for an access token.
			m_RequestTokenResponse = response;
			Twitter.API.OpenAuthorizationPage(response.Token);
		}
        else if (Debug.isDebugBuild)
        {
			Debug.Log("OnRequestTokenCallback - failed.");
		}
	}

	private void OnAccessTokenCallback(bool success, Twitter.AccessTokenResponse response)
	{
		if (success)
		{
            if (Debug.isDebugBuild)
            {
                string logMessage = "OnAccessTokenCallback - succeeded";
                logMessage += "\n    UserId : " + response.UserId;
                logMessage += "\n    ScreenName : " + response.ScreenName;
                Debug.Log(logMessage);
            }

			m_AccessTokenResponse = response;
			isAuthenticated = true;
			
			// With all four values saved, the next Authenticate succeeds without the web step.
			PreviewLabs.PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_ID, response.UserId);
			PreviewLabs.PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_SCREEN_NAME, response.ScreenName);
			PreviewLabs.PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN, response.Token);
			PreviewLabs.PlayerPrefs.SetString(PLAYER_PREFS_TWITTER_USER_TOKEN_SECRET, response.TokenSecret);
		}
        else if (Debug.isDebugBuild)
        {
			Debug.Log("OnAccessTokenCallback - failed.");
		}
	}
	
	private void OnPostTweet(bool success)
	{
        if (Debug.isDebugBuild)
        {
		    Debug.Log("OnPostTweet - " + (success ? "succedded." : "failed."));
        }
	}

}
