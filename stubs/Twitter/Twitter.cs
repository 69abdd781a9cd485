// Stand-in for the Twitter sign-in and posting plugin (namespace Twitter): sign-in is not granted, so every step reports failure (not the plugin's code).
// The game's own RequestTokenResponse and AccessTokenResponse live in src/, which this assembly cannot see, so the
// callbacks that carry them (RequestTokenCallback, AccessTokenCallback) are taken here as a plain Delegate.
using System;
using System.Collections;

namespace Twitter
{
    public delegate void PostTweetCallback(bool success);

    public static class API
    {
        // Calls back (false, no response) when the coroutine starts.
        public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, Delegate callback)
        {
            callback.DynamicInvoke(false, null);
            yield break;
        }

        // Calls back (false, no response) when the coroutine starts.
        public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, Delegate callback)
        {
            callback.DynamicInvoke(false, null);
            yield break;
        }

        // No request token is ever granted, so there is no page to open.
        public static void OpenAuthorizationPage(string requestToken)
        {
        }

        // Calls back false when the coroutine starts: nothing is posted.
        public static IEnumerator PostTweet(string text, string consumerKey, string consumerSecret, object accessToken, PostTweetCallback callback)
        {
            callback(false);
            yield break;
        }
    }
}
