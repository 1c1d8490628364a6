/*
 * Interstitial ad contract resolved through DependencyService: LoadAd first, then ShowAd returns a
 * flag.
 */
namespace WebScriptMacro.Models
{
    public interface IAdInterstitial
    {
        void LoadAd();
        bool ShowAd();
    }
}
