// Stand-in for the StartApp ad SDK: no ad network is reached; each call prints what it does.
using System;

namespace StartApp
{
    public static class StartAppWrapper
    {
        static bool loaded;

        public static void loadAd()
        {
            loaded = true;
            Console.WriteLine("StartApp: ad loaded");
        }

        /// <summary>Shows the loaded ad, if one is loaded.</summary>
        public static void showAd()
        {
            Console.WriteLine(loaded ? "StartApp: ad shown" : "StartApp: no ad loaded");
            loaded = false;
        }

        public static void addBanner()
        {
            Console.WriteLine("StartApp: banner shown");
        }

        public static void removeBanner()
        {
            Console.WriteLine("StartApp: banner removed");
        }

        /// <summary>Shows the loaded ad for the back press; false when none is loaded.</summary>
        public static bool onBackPressed(string gameObjectName)
        {
            bool shown = loaded;
            if (shown)
            {
                Console.WriteLine("StartApp: back-press ad for " + gameObjectName);
                showAd();
            }
            return shown;
        }
    }
}
