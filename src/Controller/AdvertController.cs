namespace WebScriptMacro.Controller
{
    public static class AdvertController
    {
        // Ad-free is a purchase: false until the purchase sets it.
        static bool adFree;

        public static bool IsAdFree()
        {
            return adFree;
        }

        internal static void SetAdFree(bool value)
        {
            adFree = value;
        }
    }
}
