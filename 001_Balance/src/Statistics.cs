/*
 * Records app statistics events. System covers the start-up loads: each event is written to the
 * application log with its duration in seconds or its error.
 */
public static class Statistics
{
    public static class System
    {
        private class Log : LogModule<LogModuleConfigs.Application>
        { }

        public static void AssetBundlesLoadStart()
        {
            Log.i("Statistics: asset bundles load started");
        }

        public static void AssetBundlesLoadFinish(long seconds)
        {
            Log.i("Statistics: asset bundles loaded in {0} s", seconds);
        }

        public static void AssetBundlesLoadError(string error, int code)
        {
            Log.e("Statistics: asset bundles load error {0}: {1}", code, error);
        }

        public static void BalanceLoadStart()
        {
            Log.i("Statistics: balance load started");
        }

        public static void BalanceLoadFinish(long seconds)
        {
            Log.i("Statistics: balance loaded in {0} s", seconds);
        }
    }
}
