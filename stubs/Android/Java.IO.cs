// Stand-in for Mono.Android's Java.IO.File, over System.IO.
using System.IO;

namespace Java.IO
{
    /// <summary>A file or directory path.</summary>
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(File parent, string child)
        {
            _path = Path.Combine(parent._path, child);
        }

        internal File(string path)
        {
            _path = path;
        }

        public string AbsolutePath => Path.GetFullPath(_path);

        public bool Exists() => System.IO.File.Exists(_path) || Directory.Exists(_path);

        /// <summary>Creates the directory and its missing parents; false instead of an exception.</summary>
        public bool Mkdirs()
        {
            try
            {
                if (Directory.Exists(_path))
                {
                    return false;
                }
                Directory.CreateDirectory(_path);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public override string ToString() => _path;
    }
}
