namespace WebScriptMacro.Controller
{
    public static class AppController
    {
        // The ad unit ids; an empty id means no ad of that kind.
        public static string app_adidbanner = "";
        public static string app_adidinterstitial = "";
    }
}
