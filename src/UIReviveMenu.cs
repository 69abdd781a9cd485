/*
 * Runs the revive menu: when enabled it reads the revives needed from GameState, shows the owned
 * count, and decides whether to offer a reward ad. Revive either spends owned revives and posts
 * OnRespawn, or pauses the countdown and starts a purchase. BuyRevives picks a pack from the local
 * Products table, checks internet asynchronously, then reads the store's localized price before
 * showing a YES/NO dialog. Ad and purchase outcomes are registered with NotificationCenter under
 * the same names as the handler methods, and most paths end by restarting the revive countdown.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using Facebook.Unity;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// This class will control the overall private behaviour of the revive menu
/// </summary>
public class UIReviveMenu : MonoBehaviour
{
    /// <summary>
    /// Overwritten from GameState in OnEnable. CompletedAd sets it to 0, so Revive then takes the
    /// spend path and deducts nothing.
    /// </summary>
    public int revivesNeeded = 1;
    public RectTransform topOrnaments;
    public RectTransform creditWindow;
    public RectTransform midOrnaments;
    public RectTransform reviveWindow;
    public GameObject watchAdButton;
    public GameObject addRevivesButton;
    public ReviveCountdown reviveCountdown;
    public Text revivesNeededText;
    public Text revivesHaveText;
    public Sprite buyRevives;
    /// <summary>
    /// Holds the currency-formatted database price at first, then is replaced by the store's
    /// localized price string.
    /// </summary>
    string itemPrice = string.Empty;
    string reviveString = string.Empty;
    string productID;
    GameState gameState;

    void Awake()
    {
        gameState = Singlet<GameState>.Instance;

        // Ad outcome observers are registered once here. Timer and purchase observers are added in
        // Start.
        NotificationCenter.DefaultCenter.AddObserver( this, "CompletedAd" );
        NotificationCenter.DefaultCenter.AddObserver( this, "FailedAd" );
        NotificationCenter.DefaultCenter.AddObserver( this, "SkippedAd" );
    }

    void OnEnable()
    {
        revivesNeeded = gameState.GetRevivesNeeded();
        revivesNeededText.text = revivesNeeded.ToString();
        revivesHaveText.text = gameState.playerRevives.ToString();
        addRevivesButton.SetActive( true );

        // The ad is offered only when the revives needed are at most rewardAdsMaxReviveCount, the
        // button exists and a reward video is ready. Example: a max of 1 and 2 needed hides the
        // button and shrinks the window to 350.
        if( revivesNeeded <= GameParameters.Instance.rewardAdsMaxReviveCount && watchAdButton != null && Singlet<AdsManager>.Instance.readyToShowRewardsVideo )
        {
            ActivateWatchAdButton( true );
        }
        else
        {
            ActivateWatchAdButton( false );
        }

        //make sure we are not resuming timer when we show the reward window is showing. That will cause the loading screen to appear underneath
        if( !Singlet<LoadingScreen>.Instance.showingLoadingScreen && reviveCountdown.IsPaused )
        {
            ResumeReviveTimer();
        }
    }

    void Start()
    {
        // In endless mode the credit and middle ornaments are hidden, and the top ornaments'
        // bottom anchor drops to the revive window's bottom anchor to fill the gap.
        if( Singlet<LevelBuilder>.Instance.IsEndless )
        {
            creditWindow.gameObject.SetActive( false );
            midOrnaments.gameObject.SetActive( false );
            topOrnaments.anchorMin = new Vector2( topOrnaments.anchorMin.x, reviveWindow.anchorMin.y );
        }

        NotificationCenter.DefaultCenter.AddObserver( this, "ResumeReviveTimer" );
        NotificationCenter.DefaultCenter.AddObserver( this, "OnRevivesPurchaseComplete" );
        NotificationCenter.DefaultCenter.AddObserver( this, "TransactionCancelled" );
        NotificationCenter.DefaultCenter.AddObserver( this, "StopReviveProgressBar" );
    }

    /// <summary>
    /// Stop the revive meter when checking mission progress
    /// </summary>
    public void StopReviveProgressBar()
    {
        if( reviveCountdown != null && reviveCountdown.IsCountingDown )
        {
            reviveCountdown.StopCountdown();
        }
    }

    /// <summary>
    /// Handle the process of reviving.
    /// </summary>
    public void Revive()
    {
        if( gameState == null )
        {
            gameState = Singlet<GameState>.Instance;
        }

        // With revives waived, the player respawns without spending any revives.
        if( gameState.revivesWaved )
        {
            NotificationCenter.DefaultCenter.PostNotification( this, "OnRespawn" );
        }
        else if( gameState.playerRevives < revivesNeeded )
        {
            // A negative count is clamped to 0 before the purchase flow, so the dialog never shows
            // a negative number.
            if( gameState.playerRevives < 0 )
            {
                gameState.playerRevives = 0;
            }

            // With no countdown, buy at once. If a countdown exists but is not counting down
            // (paused or finished), the press does nothing, so a press during an open purchase
            // dialog starts no second purchase.
            if( reviveCountdown == null )
            {
                BuyRevives();
            }
            else if( reviveCountdown.IsCountingDown )     //if counting down, pause revive meter and open the purchase view
            {
                reviveCountdown.PauseCountdown();
                BuyRevives();
            }
        }
        else
        {
            if( reviveCountdown != null )
            {
                reviveCountdown.StopCountdown();
            }

            // Example: 3 owned and 2 needed leaves 1.
            gameState.playerRevives -= revivesNeeded;

            if( Debug.isDebugBuild )
            {
                Debug.Log( "Revive button pressed" );
            }

            NotificationCenter.DefaultCenter.PostNotification( this, "OnRespawn" );
			// A new reward video is loaded after each paid respawn, so the next menu can offer an
			// ad again.
			Singlet<AdsManager>.Instance.LoadRewardVideoAds();
        }
    }

    /// <summary>
    /// Attempts to make a purchase based on the desired number of revives. Currently uses nearest purchase item that will fulfill your revive count on the revive menu.
    /// </summary>
    public void BuyRevives()
    {
        //figure out what revive pack to offer. Generic at the moment
        int reviveCount = 0;
        SQLite db = SqlUtils.OpenDB();
        // Picks the smallest active revive pack that covers the need. Example: packs of 1, 5 and
        // 10 with 3 needed returns the 5 pack. revivesNeeded is an int, so it joins the query as a
        // plain number.
        SqliteDataReader results = db.ExecuteQuery( "SELECT ProductID, ItemPrice, ItemValue FROM Products WHERE ItemActive = 1 AND ProductID LIKE 'revive%' AND ItemValue >= " + revivesNeeded + " ORDER BY ItemValue LIMIT 1" );

        if( results.Read() )
        {
            productID = results.GetString( 0 );
            // "C" formats with the current culture's currency symbol.
            itemPrice = results.GetFloat( 1 ).ToString( "C" );
            reviveCount = results.GetInt32( 2 );
            // Builds a label such as "5 " plus the plural string, or the singular string when the
            // count is 1.
            reviveString = string.Format( "{0} {1}", reviveCount, reviveCount == 1 ? GameStrings.Get( "REVIVE" ) : GameStrings.Get( "REVIVES" ) );
        }

        results.Close();
        results = null;

        //show store is not ready. Resume timer
        if( string.IsNullOrEmpty( productID ) )
        {
            // With no product chosen, a notice is shown and the countdown resumes once the player
            // closes it.
            DialogWindow window = DialogWindowManager.Open( GameStrings.Get( "NOREVIVESNOW" ) );
            window.OnDialogClose += ( r ) =>
            {
                if( reviveCountdown != null )
                {
                    reviveCountdown.ResumeCountdown();
                }
            };
            return;
        }

        // Revive may already have paused the countdown, so pause only when it is not already
        // paused.
        if( reviveCountdown != null && !reviveCountdown.IsPaused )
        {
            reviveCountdown.PauseCountdown();
        }

        //check for internet connection async
        Singlet<InternetAvailability>.Instance.OnCheckComplete = null;
        Singlet<InternetAvailability>.Instance.OnCheckComplete += HandleInternetOnCheckComplete;
        Singlet<InternetAvailability>.Instance.CheckAvailability( true );
    }

    private void HandleInternetOnCheckComplete( bool isAvailable )
    {
        //clear events
        Singlet<InternetAvailability>.Instance.OnCheckComplete -= HandleInternetOnCheckComplete;

        //internet is available, request product detail so we can buy our revive
        if( isAvailable )
        {
            if( Debug.isDebugBuild )
            {
                Debug.Log( "Getting product details for: " + productID );
            }

            // A null product means the store controller does not know this ID. That gets the same
            // notice and restart as being offline.
            Product product = Singlet<Store>.Instance.controller.products.WithID( productID );

            if( product == null )
            {
                DialogWindowManager.Open( GameStrings.Get( "NOMOREREVIVES" ) );

                if( reviveCountdown != null )
                {
                    reviveCountdown.RestartCountdown();
                }

                return;
            }

            itemPrice = product.metadata.localizedPriceString;
            // The format string receives the owned count, the pack label and the price as
            // arguments 0, 1 and 2. YES starts the purchase behind a loading screen, which
            // OnRevivesPurchaseComplete or TransactionCancelled hides later. NO restarts the
            // countdown.
            DialogWindowManager.Open( string.Format( GameStrings.Get( "HAVEREVIVES" ), gameState.playerRevives, reviveString, itemPrice ), new DialogWindowResult[] { DialogWindowResult.YES, DialogWindowResult.NO }, buyRevives, true, ( result ) =>
            {
                //go ahead and make the purchase
                if( result == DialogWindowResult.YES )
                {
                    Singlet<Store>.Instance.BuyItem( productID );
                    Singlet<LoadingScreen>.Instance.ShowLoadingScreen();
                }
                else if( reviveCountdown != null )
                {
                    reviveCountdown.RestartCountdown();
                }
            } );
        }
        else
        {
            DialogWindowManager.Open( GameStrings.Get( "NOMOREREVIVES" ) );

            if( reviveCountdown != null )
            {
                reviveCountdown.RestartCountdown();
            }
        }
    }

    /// <summary>
    /// Presents a video ad to the player for a single revive.
    /// </summary>
    public void WatchAd()
    {
        // With a countdown present, the ad plays only while it is counting down. A paused or
        // finished countdown makes this return without showing an ad.
        if( reviveCountdown != null )
        {
            if( reviveCountdown.IsCountingDown )
            {
                reviveCountdown.PauseCountdown();
            }
            else
            {
                return;
            }
        }

        Singlet<AdsManager>.Instance.ShowRewardVideoAd();
        // Analytics events are logged after the ad is requested, whatever its outcome.
        if( GameParameters.Instance.flurryActive )
        {
            NerdFlurry.Instance.LogEvent( "Watch_VideoAd_For_Revive" );
        }

        if( GameParameters.Instance.facebookAnalyticsActive )
        {
            Dictionary<string, object> eventParams = new Dictionary<string, object>();
            eventParams.Add( AppEventParameterName.ContentType, "RewardVideo" );
            eventParams.Add( AppEventParameterName.Level, gameState.activeLevel );
            Singlet<FBManager>.Instance.LogAppEvent( AppEventName.ViewedContent, 1.0f, eventParams );
        }
    }

    #region Revive Ad Event Handlers
    private void FailedAd()
    {
        // Hiding the button also shrinks the revive window to its no-ad height.
        ActivateWatchAdButton( false );
        ResumeReviveTimer();                //still resume revive timer otherwise the game continues without you in it.
    }

    private void SkippedAd()
    {
        ResumeReviveTimer();
    }

    /// <summary>
    /// Method responds to a message sent from <b>AdsManager</b> when an ad has been completed
    /// </summary>
    private void CompletedAd()
    {
        // Needing 0 makes the delayed Revive respawn through the spend path without deducting
        // revives. Revive runs 0.25 s later through Invoke by name.
        revivesNeeded = 0;
        revivesNeededText.text = revivesNeeded.ToString();
        MasterAudio.PlaySoundAndForget( "fanFare", 1f, null, 0f, "fanFare1" );
        Invoke( "Revive", 0.25f );
    }
    #endregion

    /// <summary>
    /// Calls RestartCountdown rather than ResumeCountdown. It does nothing when there is no
    /// countdown.
    /// </summary>
    private void ResumeReviveTimer()
    {
        if( reviveCountdown != null )
        {
            reviveCountdown.RestartCountdown();
        }
    }

    /// <summary>
    /// After a purchase the player still presses Revive again. This handler restarts the timer,
    /// hides the ad option and refreshes the owned count.
    /// </summary>
    void OnRevivesPurchaseComplete()
    {
        Singlet<LoadingScreen>.Instance.HideLoadingScreen();

        ResumeReviveTimer();

        ActivateWatchAdButton( false );

        UpdateReviveDisplay();
    }

    void TransactionCancelled()
    {
        Singlet<LoadingScreen>.Instance.HideLoadingScreen();
        ResumeReviveTimer();
    }

    void UpdateReviveDisplay()
    {
        //just update the display
        revivesHaveText.text = gameState.playerRevives.ToString();
        // The effect spawns at the owned-count text and goes on the UI layer. It is destroyed 0.1
        // s after its duration, so a 1 s system is removed at 1.1 s.
        GameObject particleObj = (GameObject)Instantiate( Resources.Load( "FX/starSplashFX" ), revivesHaveText.transform.position, revivesHaveText.transform.rotation );
        particleObj.layer = Layers.UI;
        Destroy( particleObj, particleObj.GetComponent<ParticleSystem>().main.duration + 0.1f );
        MasterAudio.PlaySoundAndForget( "fanFare", 1f, null, 0f, "fanFare1" );
    }

    /// <summary>
    /// Showing the ad button also resizes the revive window: 500 high with it, 350 without, keeping
    /// the width.
    /// </summary>
    private void ActivateWatchAdButton( bool active )
    {
        if( watchAdButton != null ) watchAdButton.SetActive( active );

        if( reviveWindow != null )
        {
            if( active )
            {
                reviveWindow.sizeDelta = new Vector2( reviveWindow.sizeDelta.x, 500 );
            }
            else
            {
                reviveWindow.sizeDelta = new Vector2( reviveWindow.sizeDelta.x, 350 );
            }
        }
    }
}
