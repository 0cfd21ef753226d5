/*
 * Platform key/value store contract: string keys hold either a single string or a string list, and
 * ClearValue removes a key's value.
 */
using System.Collections.Generic;

namespace Foundation.Core.BusinessLayer.Utilities
{
    /// <summary>
    /// Key/value persistence of the platform.
    /// </summary>
    public interface ISharedPreference
    {
        void SetValue(string key, string value);

        void SetValueAsList(string key, List<string> values);

        string GetValue(string key);

        List<string> GetValueAsList(string key);

        void ClearValue(string key);
    }
}
