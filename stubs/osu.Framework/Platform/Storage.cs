// A stand-in for osu!framework: files under a base folder.
using System.Collections.Generic;
using System.IO;

namespace osu.Framework.Platform
{
    public abstract class Storage
    {
        protected Storage(string path)
        {
            BasePath = path;
        }

        /// <summary>The folder every path of this storage is relative to.</summary>
        protected string BasePath { get; }

        /// <summary>The full path of a path relative to this storage (a rooted path stays as it is).</summary>
        public virtual string GetFullPath(string path) => Path.GetFullPath(Path.Combine(BasePath, path ?? string.Empty));

        public abstract bool Exists(string path);

        /// <summary>A storage for a folder below this one.</summary>
        public abstract Storage GetStorageForDirectory(string path);

        /// <summary>
        /// Opens a file. With the defaults (read, open or create) a missing file is created
        /// empty, so the stream is never null.
        /// </summary>
        public abstract Stream GetStream(string path, FileAccess access = FileAccess.Read, FileMode mode = FileMode.OpenOrCreate);

        /// <summary>The files in a folder of this storage, as paths relative to this storage.</summary>
        public abstract IEnumerable<string> GetFiles(string path, string pattern = "*");
    }
}
