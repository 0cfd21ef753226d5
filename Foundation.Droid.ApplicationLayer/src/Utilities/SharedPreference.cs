/*
 * Stores strings and string lists in the app's default Android shared preferences. The preferences
 * object is obtained lazily from the shared application context on first use and reused afterward.
 * Lists are serialized as a JSON object whose keys are 1-based positions, and each write is
 * committed asynchronously through Apply.
 */
using Android.Content;
using Android.Preferences;
using Foundation.Core.BusinessLayer.Configuration;
using Foundation.Core.BusinessLayer.Logger;
using Foundation.Core.BusinessLayer.Utilities;
using Org.Json;
using System.Collections.Generic;

namespace Foundation.Droid.ApplicationLayer.Utilities
{
    public class SharedPreference : ISharedPreference
    {
        const string LogTag = "Shared Preferences";
        private readonly ILogger _logger;
        private Context _context;
        private ISharedPreferences _preferences;

        public SharedPreference(ILogger logger)
        {
            _logger = logger;
        }

        public void SetValue(string key, string value)
        {
            _logger.File(LogTag, "Inside SetValue method.");
            GetSharedPreferences(AppData.Context);
            var editor = _preferences.Edit();
            editor.PutString(key, value);
            editor.Apply();
        }

        /// <summary>
        /// Keys run "1", "2", … in list order, so ["a","b"] is stored as {"1":"a","2":"b"}. An
        /// empty list stores {}, which GetValueAsList reads back as null.
        /// </summary>
        public void SetValueAsList(string key, List<string> values)
        {
            _logger.File(LogTag, "Inside SetValueAsList method.");
            GetSharedPreferences(AppData.Context);
            var editor = _preferences.Edit();
            var json = new JSONObject();
            var count = 0;

            foreach (var value in values)
            {
                count++;
                json.Put(count.ToString(), value);
            }

            editor.PutString(key, json.ToString());
            editor.Apply();
        }

        public string GetValue(string key)
        {
            _logger.File(LogTag, "Inside GetValue method.");
            GetSharedPreferences(AppData.Context);
            return _preferences.GetString(key, string.Empty);
        }

        public List<string> GetValueAsList(string key)
        {
            _logger.File(LogTag, "Inside GetValueAsList method.");
            GetSharedPreferences(AppData.Context);
            var value = _preferences.GetString(key, string.Empty);

            // Both a missing key and a key cleared by ClearValue (stored as an empty string) yield
            // null rather than an empty list.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var json = new JSONObject(value);

            if (json.Length() == 0)
            {
                return null;
            }

            var returnList = new List<string>();

            // Reads keys 1 through Length in order, so it depends on the contiguous numbering
            // written by SetValueAsList.
            for (var i = 1; i <= json.Length(); i++)
            {
                returnList.Add(json.Get(i.ToString()).ToString());
            }

            return returnList;
        }

        public void ClearValue(string key)
        {
            _logger.File(LogTag, "Inside GetValueAsList method.");
            GetSharedPreferences(AppData.Context);
            _logger.File(LogTag, "Checking if preference contains key.");

            // Clearing writes an empty string instead of removing the key, so Contains stays true
            // afterward and GetValue returns empty.
            if (_preferences.Contains(key))
            {
                _logger.File(LogTag, "Preference contains key.");
                var editor = _preferences.Edit();
                _logger.File(LogTag, "Clearing key.");
                editor.PutString(key, string.Empty);
                _logger.File(LogTag, "Saving Preference.");
                editor.Apply();
            }
        }

        /// <summary>
        /// Only the first context passed is kept; later calls reuse the cached preferences object
        /// regardless of the argument.
        /// </summary>
        private void GetSharedPreferences(Context context)
        {
            if (_context == null)
            {
                _context = context;
            }

            if (_preferences == null)
            {
                _preferences = PreferenceManager.GetDefaultSharedPreferences(_context);
            }
        }
    }
}
