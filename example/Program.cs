// The host's part: Android launching the app and the Forms platform rendering its page.
// Usage: dotnet run --project example -- <banner ad unit id> <interstitial ad unit id> [--test]
using System;
using System.Linq;
using Android.OS;
using WebScriptMacro;
using WebScriptMacro.Controller;
using WebScriptMacro.Droid.Render;
using WebScriptMacro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both ad unit ids are required; with fewer than two arguments it prints the usage and
            // exits with 1 before Forms is set up.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: <banner ad unit id> <interstitial ad unit id> [--test]");
                return 1;
            }

            // Init has to come before the App, the renderer and DependencyService.Get, since it
            // registers the renderers and dependencies they look up.
            Forms.Init(Android.App.Application.Context);
            AppController.app_adidbanner = args[0];
            AppController.app_adidinterstitial = args[1];
            // Contains checks every argument, so "--test" also counts in the first two places,
            // where it would be taken as an id too.
            App.IsTestMode = args.Contains("--test");

            AdManager.PrepareWarmup();

            var page = (Page)new App().MainPage;
            var adMobView = page.FindByName<AdMobView>("adMobView");
            var imgBanner = page.FindByName<Image>("imgBanner");
            // The renderer gets the page's own AdMobView, so its Control tells Report whether a
            // native banner is attached.
            var renderer = (AdMobViewRenderer)Platform.CreateRendererWithContext(adMobView, Android.App.Application.Context);

            void Report(string when)
            {
                Console.WriteLine($"{when}: AdMobView visible {adMobView.IsVisible}, imgBanner visible {imgBanner.IsVisible}, native banner attached {renderer.Control != null}");
            }

            page.SendAppearing();
            // Ad answers are posted to the main queue and are not delivered inside LoadAd, so the
            // state is reported only after the queue has run.
            Looper.MainLooper.RunQueued();
            Report("first appearance");

            // Appearing again makes MainPage.OnAppearing raise the view's AppearingCount once
            // more.
            page.SendDisappearing();
            page.SendAppearing();
            Looper.MainLooper.RunQueued();
            Report("after coming back");

            var interstitial = DependencyService.Get<IAdInterstitial>();
            interstitial.LoadAd();
            // The first ShowAd comes before the queued load answer has run, and the second comes
            // after it; the third comes after the queue has run once more.
            Console.WriteLine($"ShowAd before the answer: {interstitial.ShowAd()}");
            Looper.MainLooper.RunQueued();
            Console.WriteLine($"ShowAd after the answer: {interstitial.ShowAd()}");
            Looper.MainLooper.RunQueued();
            Console.WriteLine($"ShowAd after the close: {interstitial.ShowAd()}");
            return 0;
        }
    }
}
