/*
 * Forms application that starts on a MainPage and holds a static test-mode flag.
 */
using Xamarin.Forms;

namespace WebScriptMacro
{
    public class App : Application
    {
        public static bool IsTestMode { get; set; }

        public App()
        {
            MainPage = new MainPage();
        }
    }
}
