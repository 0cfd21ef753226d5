// Stand-in for Mono.Android's Org.Json.JSONObject, over System.Text.Json.
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Org.Json
{
    /// <summary>A JSON object whose keys keep their insertion order.</summary>
    public class JSONObject : Java.Lang.Object
    {
        private readonly JsonObject _json;

        public JSONObject()
        {
            _json = new JsonObject();
        }

        /// <summary>Parses the text; throws JSONException when it is not a JSON object.</summary>
        public JSONObject(string json)
        {
            try
            {
                _json = JsonNode.Parse(json) as JsonObject;
            }
            catch (Exception e) when (e is JsonException || e is ArgumentNullException)
            {
            }
            if (_json == null)
            {
                throw new JSONException("Not a JSON object: " + json);
            }
        }

        /// <summary>Sets the value of name; null removes it.</summary>
        public JSONObject Put(string name, string value)
        {
            if (value == null)
            {
                _json.Remove(name);
            }
            else
            {
                _json[name] = value;
            }
            return this;
        }

        public int Length() => _json.Count;

        /// <summary>The value of name; throws JSONException when it is missing.</summary>
        public Java.Lang.Object Get(string name)
        {
            if (!_json.TryGetPropertyValue(name, out var value))
            {
                throw new JSONException("No value for " + name);
            }
            return new Java.Lang.JavaString(value is JsonValue v && v.TryGetValue(out string text) ? text : value?.ToJsonString() ?? "null");
        }

        public override string ToString() => _json.ToJsonString();
    }

    /// <summary>Thrown for bad JSON text or a missing key.</summary>
    public class JSONException : Exception
    {
        public JSONException(string message) : base(message)
        {
        }
    }
}
