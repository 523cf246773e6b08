// Stand-in for the Google Mobile Ads SDK parts that AdsManager uses: requests load on a later
// frame (an empty ad unit id fails, as with the SDK), shows raise the opening and closed events.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public List<string> TestDevices { get; private set; }
        public bool? TagForChildDirectedTreatment { get; private set; }

        public class Builder
        {
            readonly List<string> testDevices = new List<string>();
            bool? childDirected;

            public Builder AddTestDevice(string deviceId) { testDevices.Add(deviceId); return this; }
            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) { childDirected = tagForChildDirectedTreatment; return this; }
            public AdRequest Build() => new AdRequest { TestDevices = testDevices, TagForChildDirectedTreatment = childDirected };
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs { }

    public class AdSize
    {
        public int Width { get; }
        public int Height { get; }
        public AdSize(int width, int height) { Width = width; Height = height; }
        /// <summary>Screen-wide; its height follows the screen.</summary>
        public static readonly AdSize SmartBanner = new AdSize(0, 0);
    }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    /// <summary>What banners and interstitials share: the ad unit, the load and the events.</summary>
    public abstract class AdView
    {
        protected readonly string adUnitId;
        protected bool loaded;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        protected AdView(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            AdEvents.Later(() =>
            {
                loaded = !string.IsNullOrEmpty(adUnitId);
                if (loaded) Loaded();
                else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "Invalid ad unit id" });
            });
        }

        protected virtual void Loaded() => OnAdLoaded?.Invoke(this, EventArgs.Empty);
        protected void RaiseOpening() => OnAdOpening?.Invoke(this, EventArgs.Empty);
        protected void RaiseClosed() => OnAdClosed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A loaded banner is shown until hidden.</summary>
    public class BannerView : AdView
    {
        public bool Visible { get; private set; }

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base(adUnitId) { }

        protected override void Loaded() { Visible = true; base.Loaded(); }
        public void Show() => Visible = loaded;
        public void Hide() => Visible = false;
    }

    /// <summary>Shown once per load; the player closes it on the next frame.</summary>
    public class InterstitialAd : AdView
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            RaiseOpening();
            AdEvents.Later(RaiseClosed);
        }
    }
}
