// Stand-in for Google Mobile Ads (Android.Gms.Ads), an ad service that is not rebuilt here.
// A request is answered later on the main queue, never inside LoadAd, to the listener set
// at answer time: loaded when the ad unit id has the form ca-app-pub-<digits>/<digits>,
// else failed with error code 1 (invalid request).
using System;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;

namespace Android.Gms.Ads
{
    public class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }

        public virtual void OnAdClosed()
        {
        }
    }

    public sealed class AdSize
    {
        public static AdSize SmartBanner { get; } = new AdSize();
    }

    public sealed class AdRequest
    {
        const int ErrorCodeInvalidRequest = 1;

        /// <summary>Posts the answer to a request for adUnitId; the listener is read when it runs.</summary>
        internal static void Answer(string adUnitId, Func<AdListener> listener, Action<bool> onAnswer = null)
        {
            var loaded = adUnitId != null && Regex.IsMatch(adUnitId, @"^ca-app-pub-\d+/\d+$");
            Looper.MainLooper.Post(() =>
            {
                onAnswer?.Invoke(loaded);
                if (loaded)
                    listener()?.OnAdLoaded();
                else
                    listener()?.OnAdFailedToLoad(ErrorCodeInvalidRequest);
            });
        }

        public class Builder
        {
            // Test devices only matter to the real service, which serves them test ads.
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdView : Android.Views.View
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
        {
            AdRequest.Answer(AdUnitId, () => AdListener);
        }

        /// <summary>Releases the ad: its listener is dropped, so no pending answer reaches it.</summary>
        public void Destroy()
        {
            AdListener = null;
        }
    }

    public class InterstitialAd
    {
        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            AdRequest.Answer(AdUnitId, () => AdListener, loaded => IsLoaded = loaded);
        }

        /// <summary>Uses the loaded ad up; it is dismissed at once, so OnAdClosed is posted.</summary>
        public void Show()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            Looper.MainLooper.Post(() => AdListener?.OnAdClosed());
        }
    }
}
