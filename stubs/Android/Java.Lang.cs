// Stand-in for Mono.Android's Java.Lang.Object: the base of the Android peer types.
using System;

namespace Java.Lang
{
    /// <summary>Base of the stand-in Android objects.</summary>
    public class Object : IDisposable
    {
        /// <summary>Releases nothing; may be called any number of times.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A string wrapped as a Java object.</summary>
    internal sealed class JavaString : Object
    {
        private readonly string _value;

        public JavaString(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}
