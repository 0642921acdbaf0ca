// A stand-in for osu!framework: resources fetched by URL (http and https names only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace osu.Framework.IO.Stores
{
    public class OnlineStore : IResourceStore<byte[]>
    {
        private static readonly HttpClient client = new HttpClient();

        public byte[] Get(string name)
        {
            if (!isUrl(name))
                return null;

            try
            {
                using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, name)))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;

                    var memory = new MemoryStream();
                    response.Content.ReadAsStream().CopyTo(memory);
                    return memory.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<byte[]> GetAsync(string name, CancellationToken cancellationToken = default)
        {
            if (!isUrl(name))
                return null;

            try
            {
                using (var response = await client.GetAsync(name, cancellationToken).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;

                    return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                return null;
            }
        }

        public Stream GetStream(string name)
        {
            byte[] data = Get(name);
            return data == null ? null : new MemoryStream(data);
        }

        public IEnumerable<string> GetAvailableResources() => Enumerable.Empty<string>();

        private static bool isUrl(string name)
            => Uri.TryCreate(name, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        public void Dispose()
        {
        }
    }
}
