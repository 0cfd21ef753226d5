// Stand-in for Mono.Android's Java.Util.Locale.
using System;

namespace Java.Util
{
    /// <summary>A language and country.</summary>
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, "")
        {
        }

        public Locale(string language, string country)
        {
            // A null argument throws ArgumentNullException here, whereas Java's Locale throws
            // NullPointerException.
            Language = (language ?? throw new ArgumentNullException(nameof(language))).ToLowerInvariant();
            Country = (country ?? throw new ArgumentNullException(nameof(country))).ToUpperInvariant();
        }

        public static Locale Taiwan { get; } = new Locale("zh", "TW");

        public string Language { get; }

        public string Country { get; }

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
