// A stand-in for osu!framework: the embedded resources of an assembly, looked up by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace osu.Framework.IO.Stores
{
    /// <summary>
    /// Files embedded from the assembly's "Resources" folder are named
    /// "{assembly}.Resources.{path with dots}"; a lookup such as "Textures/foo.png" finds
    /// "{assembly}.Resources.Textures.foo.png". Folder names are matched the way the build
    /// turns them into manifest names (characters other than letters, digits and '_' become '_').
    /// </summary>
    public class DllResourceStore : IResourceStore<byte[]>
    {
        private readonly Assembly assembly;
        private readonly string prefix;
        private readonly Dictionary<string, string> manifestNames;

        public DllResourceStore(Assembly assembly)
        {
            this.assembly = assembly;
            // Unlike osu!framework, whose prefix is only the assembly's file name, this stub adds
            // "Resources.", so every lookup starts inside that folder.
            prefix = $"{assembly.GetName().Name}.Resources.";
            // Names match here whatever their case; the real store passes the built name straight
            // to GetManifestResourceStream, which matches case exactly.
            manifestNames = assembly.GetManifestResourceNames().ToDictionary(n => n, n => n, StringComparer.OrdinalIgnoreCase);
        }

        public byte[] Get(string name)
        {
            using (Stream stream = GetStream(name))
            {
                if (stream == null)
                    return null;

                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public Task<byte[]> GetAsync(string name, CancellationToken cancellationToken = default) => Task.Run(() => Get(name), cancellationToken);

        public Stream GetStream(string name)
        {
            if (string.IsNullOrEmpty(name) || !manifestNames.TryGetValue(toManifestName(name), out string manifestName))
                return null;

            return assembly.GetManifestResourceStream(manifestName);
        }

        public IEnumerable<string> GetAvailableResources()
            => manifestNames.Keys.Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).Select(n => n.Substring(prefix.Length));

        private string toManifestName(string name)
        {
            string[] parts = name.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var result = new StringBuilder(prefix);

            for (int i = 0; i < parts.Length - 1; i++)
                result.Append(toFolderIdentifier(parts[i])).Append('.');

            if (parts.Length > 0)
                result.Append(parts[^1]);

            return result.ToString();
        }

        private static string toFolderIdentifier(string folder)
        {
            var result = new StringBuilder();

            foreach (char c in folder)
                result.Append(char.IsLetterOrDigit(c) || c == '_' || c == '.' ? c : '_');

            if (result.Length > 0 && char.IsDigit(result[0]))
                result.Insert(0, '_');

            return result.ToString();
        }

        public void Dispose()
        {
        }
    }
}
