// A stand-in for osu!framework: resource stores searched in the order they were added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace osu.Framework.IO.Stores
{
    public class ResourceStore<T> : IResourceStore<T>
        where T : class
    {
        private readonly List<IResourceStore<T>> stores = new List<IResourceStore<T>>();
        private readonly List<string> extensions = new List<string>();

        public ResourceStore()
        {
        }

        public ResourceStore(IResourceStore<T> store)
        {
            AddStore(store);
        }

        /// <summary>
        /// Stores can only be added in this stub: it has no RemoveStore, unlike osu!framework's
        /// ResourceStore, where a store can also be taken out of the search list again.
        /// </summary>
        public virtual void AddStore(IResourceStore<T> store)
        {
            lock (stores)
                stores.Add(store);
        }

        /// <summary>A name is also looked up with this extension appended ("name" → "name.ext").</summary>
        public void AddExtension(string extension)
        {
            extension = extension.Trim('.');

            lock (extensions)
            {
                if (!extensions.Contains(extension))
                    extensions.Add(extension);
            }
        }

        public virtual T Get(string name)
        {
            foreach (var store in currentStores())
            {
                foreach (string candidate in candidates(name))
                {
                    T result = store.Get(candidate);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        public virtual async Task<T> GetAsync(string name, CancellationToken cancellationToken = default)
        {
            foreach (var store in currentStores())
            {
                foreach (string candidate in candidates(name))
                {
                    T result = await store.GetAsync(candidate, cancellationToken).ConfigureAwait(false);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        public virtual Stream GetStream(string name)
        {
            foreach (var store in currentStores())
            {
                foreach (string candidate in candidates(name))
                {
                    Stream result = store.GetStream(candidate);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        public IEnumerable<string> GetAvailableResources() => currentStores().SelectMany(s => s.GetAvailableResources()).Distinct().ToList();

        private IResourceStore<T>[] currentStores()
        {
            lock (stores)
                return stores.ToArray();
        }

        private IEnumerable<string> candidates(string name)
        {
            if (string.IsNullOrEmpty(name))
                yield break;

            yield return name;

            string[] exts;
            lock (extensions)
                exts = extensions.ToArray();

            foreach (string ext in exts)
                yield return $"{name}.{ext}";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var store in currentStores())
                    store.Dispose();
            }
        }
    }
}
