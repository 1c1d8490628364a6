/*
 * Page built from its XAML that raises the AdMobView's AppearingCount on every appearance, after
 * the base OnAppearing has run.
 */
using Xamarin.Forms;

namespace WebScriptMacro
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            adMobView.AppearingCount++;
        }
    }
}
