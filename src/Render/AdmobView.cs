/*
 * Supplies the Android ad views behind the shared Xamarin.Forms AdMobView and the interstitial
 * service that the assembly attributes register. AdManager keeps a static queue of banner AdViews
 * that start loading before they are needed. Each banner sits in an AdViewStatus whose listener
 * records whether its load succeeded or failed. AdMobViewRenderer takes one queued banner per
 * render and either shows the outcome at once or attaches an AdListenerBanner that shows it when
 * loading ends. AdInterstitial loads one full-screen ad, and its listener reloads after each close
 * so the next ShowAd can find a loaded ad.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Gms.Ads;
using WebScriptMacro.Controller;
using WebScriptMacro.Droid.Render;
using WebScriptMacro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(WebScriptMacro.Models.AdMobView), typeof(AdMobViewRenderer))]
[assembly: Xamarin.Forms.Dependency(typeof(AdInterstitial))]
namespace WebScriptMacro.Droid.Render
{
    public class AdInterstitial : IAdInterstitial
    {
        public InterstitialAd interstitialAd;

        /// <summary>
        /// The unit id is fixed here, once. Test mode uses a fixed test id; otherwise it uses the
        /// value AppController.app_adidinterstitial holds at construction time.
        /// </summary>
        public AdInterstitial()
        {
            interstitialAd = new InterstitialAd(Android.App.Application.Context);
            interstitialAd.AdListener = new AdListenerInterstitial(this);
            if (App.IsTestMode)
            {
                interstitialAd.AdUnitId = "ca-app-pub-3940256099942544/1033173712";
            }
            else
            {
                interstitialAd.AdUnitId = AppController.app_adidinterstitial;
            }
            
        }
        /// <summary>
        /// Returns without requesting when the interstitial id is empty or the app is ad-free. A
        /// new request is built only while no ad is loaded, so calling this again after a
        /// successful load does nothing.
        /// </summary>
        public void LoadAd()
        {
            if (string.IsNullOrEmpty(AppController.app_adidinterstitial))
                return;

            if (AdvertController.IsAdFree())
                return;

            if (!interstitialAd.IsLoaded)
            {
                var requestBuilder = new AdRequest.Builder();

                if (App.IsTestMode)
                {
                    requestBuilder.AddTestDevice("97FA6EF7572439AAFE0D2774EBBB5F72");
                }

                interstitialAd.LoadAd(requestBuilder.Build());
            }

        }

        /// <summary>
        /// Returns true only if an ad was already loaded and Show was called. It returns false for
        /// an empty id, for ad-free mode, or while nothing is loaded, and in those cases it does
        /// not start a load.
        /// </summary>
        public bool ShowAd()
        {
            if (string.IsNullOrEmpty(AppController.app_adidinterstitial))
                return false;

            if (AdvertController.IsAdFree())
                return false;

            var isLoaded = interstitialAd.IsLoaded;
            if (isLoaded)
                interstitialAd.Show();

            return isLoaded;
        }
    }

    public class AdListenerInterstitial : AdListener
    {
        AdInterstitial interstitial { get; set; }

        public AdListenerInterstitial(AdInterstitial ad)
        {
            interstitial = ad;
        }

        /// <summary>
        /// Reloading on close readies the next interstitial right after the user dismisses this
        /// one. Exceptions are logged rather than let out of the SDK callback.
        /// </summary>
        public override void OnAdClosed()
        {
            base.OnAdClosed();
            try
            {
                interstitial.LoadAd();
            }
            catch (Exception ex)
            {
                DebugController.Log("Admob OnAdClosed:" + ex.Message);
            }
            
        }

        public override void OnAdLoaded()
        {
            DebugController.Log("InterstitialAd finished loading!");

            base.OnAdLoaded();
        }
    }
    public static class AdManager
    {
        /// <summary>
        /// Shared by every renderer: Prepare appends new banners at the end and hands them out from
        /// the front.
        /// </summary>
        public static List<AdViewStatus> adList = new List<AdViewStatus>();
        /// <summary>
        /// Gives each created banner a distinct number, which is used only in the log tags.
        /// </summary>
        public static int AdSeq = 0;

        public static void PrepareWarmup()
        {
            // Fills the queue without taking a banner out. With 0 queued it creates 2. With 2 or
            // more queued, 2 - count is zero or negative, so it creates none.
            Prepare(Android.App.Application.Context,2,false);
        }

        /// <summary>
        /// Tops up the queue to loadCount only when it holds 3 or fewer, then optionally removes
        /// the oldest banner. Example with loadCount 4: an empty queue gets seq 0–3 and returns seq
        /// 0, leaving 3. The next call sees 3, adds seq 4 and returns seq 1. It returns null when
        /// retrieve is false, or when the queue stays empty.
        /// </summary>
        public static AdViewStatus Prepare(Context context, int loadCount = 4,bool retrieve = true)
        {
            var count = adList.Count;

            if (count <= 3)
            {
                for (int i = 0; i < (loadCount - count); i++)
                {
                    AdViewStatus adView = new AdViewStatus();
                    adView.AdSeq = AdSeq++;

                    adView.AdView = new AdView(context);
                    adView.AdView.AdSize = AdSize.SmartBanner;

                    if (App.IsTestMode)
                    {
                        adView.AdView.AdUnitId = "ca-app-pub-3940256099942544/6300978111";
                    }
                    else
                    {
                        adView.AdView.AdUnitId = AppController.app_adidbanner;
                    }
                    
                    var requestBuilder = new AdRequest.Builder();
                    if (App.IsTestMode)
                    {
                        requestBuilder.AddTestDevice("97FA6EF7572439AAFE0D2774EBBB5F72");
                        requestBuilder.AddTestDevice("3997F940D894BC42F21F689244135213");
                    }            

                    adView.AdView.LoadAd(requestBuilder.Build());
                    // AdListenerStatus records the outcome, so a banner that finishes before it
                    // leaves the queue can still be displayed immediately.
                    adView.AdView.AdListener = new AdViewStatus.AdListenerStatus(adView);

                    adList.Add(adView);

                    DebugController.LogConsole($"AdsTest-create {adView.AdSeq}");
                }
            }

            AdViewStatus adViewStatus = null;
            if (retrieve)
            {
                // FirstOrDefault takes the oldest banner, which has had the longest time to finish
                // loading.
                adViewStatus = adList.FirstOrDefault();
                if (adViewStatus != null)
                {
                    adList.Remove(adViewStatus);
                }
            }
            return adViewStatus;
        }
    }

    /// <summary>
    /// Pairs a banner with its load outcome. IsReady and IsFailed start false and are set by
    /// whichever listener is attached when the SDK reports.
    /// </summary>
    public class AdViewStatus
    {
        public int AdSeq { get; set; }
        public bool IsReady { get; set; }
        public bool IsFailed { get; set; }
        public AdView AdView { get; set; }

        public class AdListenerStatus : AdListener
        {
            AdViewStatus adViewStatus { get; set; }

            public AdListenerStatus(AdViewStatus ad)
            {
                adViewStatus = ad;
            }

            public override void OnAdLoaded()
            {
                adViewStatus.IsReady = true;

                base.OnAdLoaded();
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                adViewStatus.IsFailed = true;
                base.OnAdFailedToLoad(errorCode);
            }
        }
    }

    public class AdMobViewRenderer : ViewRenderer<AdMobView, AdView>
    {
        public AdMobViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<AdMobView> e)
        {
            base.OnElementChanged(e);

            // Rendering is skipped with no banner id or in ad-free mode, so Control stays null and
            // the element shows no native banner.
            if (string.IsNullOrEmpty(AppController.app_adidbanner))
                return;

            if (AdvertController.IsAdFree())
                return;

            // The Control == null check keeps a renderer that already has a banner from taking
            // another on this event. The parent must be a StackLayout, because the cast throws
            // otherwise.
            if (e.NewElement != null && Control == null)
            {
                RenderAdView((StackLayout)e.NewElement.Parent);
            }
        }
        

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (string.IsNullOrEmpty(AppController.app_adidbanner))
                return;

            if (AdvertController.IsAdFree())
                return;

            // Each change of AppearingCount while a banner is shown swaps in a fresh one from the
            // queue.
            if (e.PropertyName == "AppearingCount" && Control != null)
            {
                RenderAdView((StackLayout)Element.Parent);
            }
           
        }

        public void RenderAdView(StackLayout container)
        {
            // Prepare's default loadCount of 4 refills the queue before a banner is taken, so
            // later renders usually get one that started loading earlier.
            var adStat = AdManager.Prepare(Context);

            if (adStat != null)
            {
                // The banner it replaces is destroyed, so its listener, page and refresh are released.
                Control?.Destroy();
                SetNativeControl(adStat.AdView);

                // If the queued listener has already recorded an outcome, no further callback
                // needs to be waited for.
                if (adStat.IsReady || adStat.IsFailed)
                {
                    DebugController.LogConsole($"AdsTest-HasResult {adStat.AdSeq}");

                    AdListenerBanner.DisplayAd(adStat, container, Element);
                    
                }
                else
                {
                    DebugController.LogConsole($"AdsTest-NoResult {adStat.AdSeq}");
                    // Replacing the listener means the AdListenerStatus no longer updates this
                    // banner; AdListenerBanner sets the flags itself and then displays.
                    adStat.AdView.AdListener = new AdListenerBanner(adStat, container, Element);
                }
            }
        }
    }

    public class AdListenerBanner : AdListener
    {
        AdMobView Element { get; set; }
        AdViewStatus adViewStatus { get; set; }
        StackLayout Container { get; set; }

        public AdListenerBanner(AdViewStatus ad, StackLayout s,AdMobView el)
        {
            adViewStatus = ad;
            Container = s;
            Element = el;
        }

        /// <summary>
        /// Ready takes priority over failed. When neither flag is set, nothing changes. Any
        /// exception, such as a null Element, is logged to the console instead of propagating.
        /// </summary>
        public static void DisplayAd(AdViewStatus adViewStatus, StackLayout container, AdMobView Element)
        {
            try
            {
                if (adViewStatus.IsReady)
                {
                    if (container != null)
                    {
                        container.IsVisible = true;
                        // The image named imgBanner is the fallback shown in place of the ad; this
                        // lookup needs the container to be in a name scope that holds it.
                        var imgBanner = container.FindByName("imgBanner") as Xamarin.Forms.Image;
                        if (imgBanner != null)
                            imgBanner.IsVisible = false;
                    }
                    Element.IsVisible = true;
                    // Setting Gone and then Visible takes the native view through a visibility
                    // change even when it was already visible.
                    adViewStatus.AdView.Visibility = Android.Views.ViewStates.Gone;
                    adViewStatus.AdView.Visibility = Android.Views.ViewStates.Visible;
                    DebugController.LogConsole($"AdsTest-DisplayLoad {adViewStatus.AdSeq}");
                }
                else if (adViewStatus.IsFailed)
                {
                    if (container != null)
                    {
                        container.IsVisible = true;
                        var imgBanner = container.FindByName("imgBanner") as Xamarin.Forms.Image;
                        if (imgBanner != null)
                            imgBanner.IsVisible = true;
                    }
                    // On failure the Forms element is hidden while the container stays visible, so
                    // only the fallback image takes the space.
                    Element.IsVisible = false;
                    DebugController.LogConsole($"AdsTest-DisplayFailed {adViewStatus.AdSeq}");
                }

            }
            catch (Exception ex)
            {
                DebugController.LogConsole("Admob DisplayAd:" + ex.Message);
            }

        }

        public override void OnAdLoaded()
        {
            DebugController.LogConsole($"AdsTest-Loaded {adViewStatus.AdSeq}");

            adViewStatus.IsReady = true;
            DisplayAd(adViewStatus, Container, Element);
            
            base.OnAdLoaded();
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            DebugController.LogConsole($"AdsTest-Failed {adViewStatus.AdSeq}");
            base.OnAdFailedToLoad(errorCode);
            // The flag is set after the base call but before DisplayAd, which reads it to choose
            // the failed branch.
            adViewStatus.IsFailed = true;

            DisplayAd(adViewStatus, Container, Element);
        }

        public void AdWarmup()
        {
            // Only queues banners, through PrepareWarmup; it takes none from the queue and does
            // not affect this listener's banner.
            AdManager.PrepareWarmup();
        }


    }
}
