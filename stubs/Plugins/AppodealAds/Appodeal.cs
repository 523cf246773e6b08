// Stand-in for the Appodeal SDK parts that AdsManager uses: initialize loads the given ad types on
// a later frame (an empty app key fails), show raises the listener's shown and closed calls in
// the SDK's order, and a shown full-screen ad loads again.
using System;
using AppodealAds.Unity.Common;

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed(bool finished);
    }
}

namespace AppodealAds.Unity.Api
{
    public class Appodeal
    {
        public const int NONE = 0;
        public const int INTERSTITIAL = 1;
        public const int NON_SKIPPABLE_VIDEO = 2;
        public const int BANNER_TOP = 4;

        public enum LogLevel { None, Debug, Verbose }

        static string appKey = "";

        public static void initialize(string appKey, int adTypes)
        {
            Appodeal.appKey = appKey ?? "";
            load(adTypes);
        }

        static void load(int adTypes)
        {
            AdEvents.Later(() =>
            {
                AdEvents host = AdEvents.Host;
                bool ok = appKey.Length > 0;
                if (ok) host.loaded |= adTypes;
                if ((adTypes & INTERSTITIAL) != 0 && host.interstitialListener is IInterstitialAdListener i)
                {
                    if (ok) i.onInterstitialLoaded(false); else i.onInterstitialFailedToLoad();
                }
                if ((adTypes & NON_SKIPPABLE_VIDEO) != 0 && host.videoListener is INonSkippableVideoAdListener v)
                {
                    if (ok) v.onNonSkippableVideoLoaded(); else v.onNonSkippableVideoFailedToLoad();
                }
                if ((adTypes & BANNER_TOP) != 0 && host.bannerListener is IBannerAdListener b)
                {
                    if (ok) b.onBannerLoaded(false); else b.onBannerFailedToLoad();
                }
            });
        }

        /// <summary>Shows the first loaded type among those asked for; false when none is loaded.</summary>
        public static bool show(int adTypes)
        {
            AdEvents host = AdEvents.Host;
            if ((adTypes & INTERSTITIAL & host.loaded) != 0)
            {
                host.loaded &= ~INTERSTITIAL;
                IInterstitialAdListener l = host.interstitialListener as IInterstitialAdListener;
                l?.onInterstitialShown();
                AdEvents.Later(() => { l?.onInterstitialClosed(); load(INTERSTITIAL); });
                return true;
            }
            if ((adTypes & NON_SKIPPABLE_VIDEO & host.loaded) != 0)
            {
                host.loaded &= ~NON_SKIPPABLE_VIDEO;
                INonSkippableVideoAdListener l = host.videoListener as INonSkippableVideoAdListener;
                l?.onNonSkippableVideoShown();
                AdEvents.Later(() => { l?.onNonSkippableVideoFinished(); l?.onNonSkippableVideoClosed(true); load(NON_SKIPPABLE_VIDEO); });
                return true;
            }
            if ((adTypes & BANNER_TOP & host.loaded) != 0)
            {
                host.bannerShown |= BANNER_TOP;
                (host.bannerListener as IBannerAdListener)?.onBannerShown();
                return true;
            }
            return false;
        }

        public static void hide(int adTypes) => AdEvents.Host.bannerShown &= ~adTypes;

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) => AdEvents.Host.interstitialListener = listener;
        public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener) => AdEvents.Host.videoListener = listener;
        public static void setBannerCallbacks(IBannerAdListener listener) => AdEvents.Host.bannerListener = listener;

        /// <summary>There is no permission dialog here: both permissions are granted.</summary>
        public static void requestAndroidMPermissions(IPermissionGrantedListener listener)
        {
            AdEvents.Later(() =>
            {
                listener.writeExternalStorageResponse(0);
                listener.accessCoarseLocationResponse(0);
            });
        }

        public static void setLogLevel(LogLevel logLevel) { }
        public static void setSmartBanners(bool value) { }
        public static void setBannerAnimation(bool value) { }
        public static void setBannerBackground(bool value) { }
        public static void muteVideosIfCallsMuted(bool value) { }
    }
}
