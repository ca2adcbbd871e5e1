/*
 * Looks up application settings by using each Key member's enum name as its appSettings key.
 */
using System;
using System.Configuration;

namespace TouchRecorder
{
    public static class AppConfig
    {
        public enum Key
        {
            MainViewFelicaPollingCount,
            CardViewFelicaPollingCount
        }

        public static string GetKey(this AppConfig.Key _key)
        {
            return Enum.GetName(typeof(Key), _key);
        }

        public static string GetValue(this AppConfig.Key _key)
        {
            // The indexer returns null when the configuration has no entry with that name.
            return ConfigurationManager.AppSettings[_key.GetKey()];
        }
    }
}
