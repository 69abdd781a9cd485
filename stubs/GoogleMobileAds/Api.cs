// Stand-in for GoogleMobileAds.Api (Google Mobile Ads): requests are kept, but no ad is ever filled, so nothing loads or shows (not Google's code).
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Top,
        Bottom,
        Center
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class AdRequest
    {
        private AdRequest(Builder builder)
        {
            Keywords = new List<string>(builder.keywords);
            TestDevices = new List<string>(builder.testDevices);
            Extras = new Dictionary<string, string>(builder.extras);
            TagForChildDirectedTreatment = builder.childDirected;
        }

        public List<string> Keywords { get; private set; }
        public List<string> TestDevices { get; private set; }
        public Dictionary<string, string> Extras { get; private set; }
        public bool? TagForChildDirectedTreatment { get; private set; }

        public class Builder
        {
            internal readonly List<string> keywords = new List<string>();
            internal readonly List<string> testDevices = new List<string>();
            internal readonly Dictionary<string, string> extras = new Dictionary<string, string>();
            internal bool? childDirected;

            public Builder AddKeyword(string keyword)
            {
                keywords.Add(keyword);
                return this;
            }

            public Builder AddTestDevice(string deviceId)
            {
                testDevices.Add(deviceId);
                return this;
            }

            public Builder AddExtra(string key, string value)
            {
                extras[key] = value;
                return this;
            }

            public Builder TagForChildDirectedTreatment(bool tag)
            {
                childDirected = tag;
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest(this);
            }
        }
    }

    public class BannerView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            AdUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdClosed;

        public string AdUnitId { get; private set; }

        public void LoadAd(AdRequest request)
        {
        }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        public void Destroy()
        {
        }
    }

    public class InterstitialAd
    {
        public InterstitialAd(string adUnitId)
        {
            AdUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdClosed;

        public string AdUnitId { get; private set; }

        public void LoadAd(AdRequest request)
        {
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }

        public void Destroy()
        {
        }
    }

    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        // The rewarded video's result events. No ad is filled, so a load fails as a no-fill network's does.
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (OnAdFailedToLoad != null)
            {
                OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            }
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }
}
