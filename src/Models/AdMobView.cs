using Xamarin.Forms;

namespace WebScriptMacro.Models
{
    public class AdMobView : View
    {
        public static readonly BindableProperty AppearingCountProperty =
            BindableProperty.Create(nameof(AppearingCount), typeof(int), typeof(AdMobView), 0);

        // Raised by the page each time it appears, so the renderer takes a fresh banner.
        public int AppearingCount
        {
            get { return (int)GetValue(AppearingCountProperty); }
            set { SetValue(AppearingCountProperty, value); }
        }
    }
}
