/*
 * Xunit tests that drive the app's ads through the stubbed Android and Forms layers. Each test
 * builds MainPage with its rendered AdMobView or resolves a fresh IAdInterstitial, then runs the
 * main queue to deliver the stub's ad answers. The constructor drains leftover answers and resets
 * the static banner pool, ids, test mode and ad-free flag, so the tests rely on running one at a
 * time. Ids of the form ca-app-pub-digits/digits load, and the malformed id fails.
 */
using Application = Android.App.Application;
using Android.OS;
using WebScriptMacro;
using WebScriptMacro.Controller;
using WebScriptMacro.Droid.Render;
using WebScriptMacro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// The banner pool, the settings and the main queue are shared static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class AdTests
    {
        const string BannerId = "ca-app-pub-1111/2222";
        const string InterstitialId = "ca-app-pub-1111/3333";
        const string MalformedId = "not-an-ad-unit";

        static AdTests()
        {
            // The static constructor runs before the first test of the class, so the renderers and
            // dependencies that Screen and NewInterstitial look up are registered only once.
            Forms.Init(Application.Context);
        }

        public AdTests()
        {
            // Answers left queued by an earlier test go to that test's listeners.
            Looper.MainLooper.RunQueued();
            AdManager.adList.Clear();
            AdManager.AdSeq = 0;
            // Each test starts with loadable ids, test mode off and ads enabled; tests that need
            // other settings change them before building a Screen.
            AppController.app_adidbanner = BannerId;
            AppController.app_adidinterstitial = InterstitialId;
            App.IsTestMode = false;
            AdvertController.SetAdFree(false);
        }

        /// <summary>The app's page with its AdMobView rendered as the Forms platform renders it.</summary>
        sealed class Screen
        {
            public Screen()
            {
                Page = (Page)new App().MainPage;
                View = Page.FindByName<AdMobView>("adMobView");
                Fallback = Page.FindByName<Image>("imgBanner");
                Renderer = (AdMobViewRenderer)Platform.CreateRendererWithContext(View, Application.Context);
            }

            public Page Page { get; }
            public AdMobView View { get; }
            public Image Fallback { get; }
            public AdMobViewRenderer Renderer { get; }
            /// <summary>
            /// The container is the AdMobView's parent StackLayout; an ad counts as shown only when
            /// the container and the view are visible and the fallback image is not, and the
            /// fallback counts as shown in the reverse case.
            /// </summary>
            public bool ContainerShows => ((StackLayout)View.Parent).IsVisible;
            public bool ShowsAd => ContainerShows && View.IsVisible && !Fallback.IsVisible;
            public bool ShowsFallback => ContainerShows && Fallback.IsVisible && !View.IsVisible;
        }

        static IAdInterstitial NewInterstitial()
        {
            // NewInstance gives each test its own interstitial instead of the shared global one,
            // so load state does not carry over between tests.
            return DependencyService.Get<IAdInterstitial>(DependencyFetchTarget.NewInstance);
        }

        static void Run()
        {
            Looper.MainLooper.RunQueued();
        }

        [Theory]
        [InlineData(BannerId, true)]
        [InlineData(MalformedId, false)]
        public void Banner_AnsweringAfterBeingTaken_ShowsAdOrFallback(string bannerId, bool loads)
        {
            AppController.app_adidbanner = bannerId;
            var screen = new Screen();
            // A banner is attached at once, but the container stays hidden until the answer
            // arrives.
            Assert.NotNull(screen.Renderer.Control);
            Assert.False(screen.ContainerShows);

            // Running the queue delivers the answer: BannerId loads, so the ad shows, and
            // MalformedId fails, so the fallback image shows instead.
            Run();

            Assert.Equal(loads, screen.ShowsAd);
            Assert.Equal(!loads, screen.ShowsFallback);
        }

        [Fact]
        public void Appearing_AttachesAFreshBannerAndTopsUpThePool()
        {
            var screen = new Screen();
            var first = screen.Renderer.Control;

            // SendAppearing raises AppearingCount through MainPage.OnAppearing; the test expects a
            // different control and three pooled banners afterwards.
            screen.Page.SendAppearing();

            Assert.NotNull(screen.Renderer.Control);
            Assert.NotSame(first, screen.Renderer.Control);
            Assert.Equal(3, AdManager.adList.Count);
            // The replaced banner is destroyed: its listener, holding the page, is released.
            Assert.Null(first.AdListener);
        }

        [Fact]
        public void Warmup_FillsThePoolToTwo_AndThePageShowsAnAnsweredBannerAtOnce()
        {
            // Warmup is expected to leave two banners that are ready once their answers have run,
            // so a new page shows one without another run of the queue.
            AdManager.PrepareWarmup();
            Run();
            Assert.Equal(2, AdManager.adList.Count);
            Assert.All(AdManager.adList, ad => Assert.True(ad.IsReady));

            var screen = new Screen();

            Assert.True(screen.ShowsAd);
        }

        [Fact]
        public void Interstitial_ShowsOnceLoaded_AndTheCloseLoadsTheNext()
        {
            var interstitial = NewInterstitial();
            interstitial.LoadAd();
            // False before the load answer has run; after it, the first ShowAd succeeds and the
            // second fails.
            Assert.False(interstitial.ShowAd());

            Run();
            Assert.True(interstitial.ShowAd());
            Assert.False(interstitial.ShowAd());

            // RunQueued also runs what is posted while it runs, so a load started from the close
            // callback is answered within this same call.
            Run();
            Assert.True(interstitial.ShowAd());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Gating_EmptyIdsOrAdFree_ShowNoAd(bool adFree)
        {
            // Gate(true) blocks ads, either through the ad-free flag or by emptying both ids;
            // Gate(false) undoes it.
            void Gate(bool on)
            {
                if (adFree)
                {
                    AdvertController.SetAdFree(on);
                }
                else
                {
                    AppController.app_adidbanner = on ? "" : BannerId;
                    AppController.app_adidinterstitial = on ? "" : InterstitialId;
                }
            }

            var interstitial = NewInterstitial();
            var shown = new Screen();
            Gate(true);
            // While gated, a newly rendered page gets no banner, and an already rendered page
            // keeps its current banner when it appears again.
            Assert.Null(new Screen().Renderer.Control);
            var before = shown.Renderer.Control;
            shown.Page.SendAppearing();
            Assert.Same(before, shown.Renderer.Control);

            interstitial.LoadAd();
            Run();
            // A load made while gated leaves nothing to show, even after the gate opens.
            Gate(false);
            Assert.False(interstitial.ShowAd());

            interstitial.LoadAd();
            Run();
            // Gating after a successful load blocks ShowAd, and the earlier load can still be
            // shown once the gate opens again.
            Gate(true);
            Assert.False(interstitial.ShowAd());
            Gate(false);
            Assert.True(interstitial.ShowAd());
        }

        [Fact]
        public void TestMode_SampleUnitsReplaceTheConfiguredOnes()
        {
            // Asserts that test mode ignores the configured ids: with both ids malformed, the
            // banner still shows and the interstitial loads.
            App.IsTestMode = true;
            AppController.app_adidbanner = MalformedId;
            AppController.app_adidinterstitial = MalformedId;
            var screen = new Screen();
            var interstitial = NewInterstitial();
            interstitial.LoadAd();

            Run();

            Assert.True(screen.ShowsAd);
            Assert.True(interstitial.ShowAd());
        }

        [Fact]
        public void Prepare_TopsUpToLoadCountOnlyWhileThreeOrFewerArePooled()
        {
            // Worked case: asking for 3 and then for 4 leaves 4 pooled, and asking for 6 with four
            // already pooled adds none, since four is more than three.
            AdManager.Prepare(Application.Context, 3, false);
            AdManager.Prepare(Application.Context, 4, false);
            Assert.Equal(4, AdManager.adList.Count);

            AdManager.Prepare(Application.Context, 6, false);
            Assert.Equal(4, AdManager.adList.Count);
        }

        [Fact]
        public void Prepare_HandsOutTheOldestFirst()
        {
            AdManager.Prepare(Application.Context, 2, false);
            var oldest = AdManager.adList[0];

            // The one-argument Prepare is expected to return the banner at index 0 and remove it
            // from the pool.
            Assert.Same(oldest, AdManager.Prepare(Application.Context));
            Assert.DoesNotContain(oldest, AdManager.adList);
        }
    }
}
