/*
 * Reads and writes key/value rows of the settings table, with one context per call. Upsert creates
 * the row when the key is absent, and FindValue reduces a lookup to the stored string or null.
 */
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Entities;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
    public static class CommonSetting
    {
        public struct UpdateRequest
        {
            public string SettingId { get; set; }
            public string Value { get; set; }
        }

        public static int Upsert(UpdateRequest _request)
        {
            int updateCount = 0;

            using (var db = new EfDbContext())
            {
                var setting = db.Settings.Find(_request.SettingId);
                if (setting == null)
                {
                    setting = new Setting
                    {
                        SettingId = _request.SettingId,
                    };
                    db.Add(setting);
                }
                // Value is set after the branch so that a new row and an existing one are handled
                // the same way. The count returned is 1 in either case, or 0 when an existing row
                // already held this value.
                setting.Value = _request.Value;
                updateCount = db.SaveChanges();
            }
            return updateCount;
        }

        public static Setting Find(string _settingId)
        {
            Setting setting = null;
            using (var db = new EfDbContext())
            {
                setting = db.Settings
                        .Find(_settingId);
            }
            return setting;
        }

        public static string FindValue(string _settingId)
        {
            Setting setting = Find(_settingId);
            if (setting != null)
            {
                return setting.Value;
            }
            return null;
        }
    }
}
