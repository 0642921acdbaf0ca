// A stand-in for osu!framework: a source of named resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace osu.Framework.IO.Stores
{
    public interface IResourceStore<T> : IDisposable
    {
        /// <summary>The resource of that name, or null when this store has none.</summary>
        T Get(string name);

        Task<T> GetAsync(string name, CancellationToken cancellationToken = default);

        /// <summary>The resource of that name as a stream, or null when this store has none.</summary>
        Stream GetStream(string name);

        IEnumerable<string> GetAvailableResources();
    }
}
