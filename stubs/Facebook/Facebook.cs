// Stand-in for Facebook.Unity (Facebook SDK): initializes, but sign-in is not granted, so every call needing a user answers with an error (not Facebook's code).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public static class AppEventName
    {
        public const string UnlockedAchievement = "fb_mobile_achievement_unlocked";
        public const string InitiatedCheckout = "fb_mobile_initiated_checkout";
        public const string ViewedContent = "fb_mobile_content_view";
    }

    public static class AppEventParameterName
    {
        public const string ContentID = "fb_content_id";
        public const string ContentType = "fb_content_type";
        public const string Currency = "fb_currency";
        public const string NumItems = "fb_num_items";
        public const string Level = "fb_level";
        public const string PaymentInfoAvailable = "fb_payment_info_available";
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    // The one answer the stand-in gives: an error, with nothing in the result.
    internal class FailedResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult
    {
        public FailedResult(string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            ResultDictionary = new Dictionary<string, object>();
            RawResult = "{\"error\":" + JsonConvert.ToString(error) + "}";
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
    }

    public class AccessToken
    {
        private AccessToken()
        {
        }

        // Sign-in is not granted, so there is never a token.
        public static AccessToken CurrentAccessToken
        {
            get { return null; }
        }

        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object> { { "user_id", UserId }, { "permissions", Permissions } });
        }
    }

    public static class FB
    {
        private const string LoginUnavailable = "Facebook login is not available: login cancelled.";
        private const string NotLoggedIn = "Facebook is not available: not logged in.";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            // Always false here; the SDK gives true once a login has set a current access token.
            get { return false; }
        }

        public static string AppId
        {
            // Empty here; the SDK returns the app ID from its settings.
            get { return string.Empty; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            // Init completes within the call and onInitComplete runs at once; onHideUnity is
            // ignored. The SDK initializes asynchronously and calls back later.
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // No login dialog opens: the callback gets a cancelled error at once, unlike the SDK,
            // which calls back when the user ends the login flow.
            Answer(callback, new FailedResult(LoginUnavailable, true));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, new FailedResult(LoginUnavailable, true));
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, new FailedResult(NotLoggedIn, false));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Answer(callback, new FailedResult(NotLoggedIn, true));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Answer(callback, new FailedResult(NotLoggedIn, true));
        }

        /// <summary>
        /// Drops the event, as LogPurchase drops purchases; the SDK sends both to Facebook's app
        /// analytics.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
        }

        private static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                callback(result);
            }
        }
    }
}
