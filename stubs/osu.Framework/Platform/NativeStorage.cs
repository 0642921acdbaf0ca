// A stand-in for osu!framework: a storage over real files under a folder of the machine.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace osu.Framework.Platform
{
    public class NativeStorage : Storage
    {
        private readonly GameHost host;

        public NativeStorage(string path, GameHost host = null)
            : base(path)
        {
            this.host = host;
        }

        public override bool Exists(string path) => File.Exists(GetFullPath(path));

        public override Storage GetStorageForDirectory(string path) => new NativeStorage(GetFullPath(path), host);

        /// <summary>
        /// With read access a missing file is created empty here (folders included), unlike
        /// osu!framework, which returns null for a missing file opened to read.
        /// </summary>
        public override Stream GetStream(string path, FileAccess access = FileAccess.Read, FileMode mode = FileMode.OpenOrCreate)
        {
            string fullPath = GetFullPath(path);

            if (mode != FileMode.Open && mode != FileMode.Truncate)
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

            return new FileStream(fullPath, mode, access, access == FileAccess.Read ? FileShare.ReadWrite : FileShare.Read);
        }

        public override IEnumerable<string> GetFiles(string path, string pattern = "*")
        {
            string fullPath = GetFullPath(path);
            string root = GetFullPath(string.Empty);

            if (!Directory.Exists(fullPath))
                return Enumerable.Empty<string>();

            return Directory.GetFiles(fullPath, pattern).Select(f => Path.GetRelativePath(root, f)).ToList();
        }
    }
}
