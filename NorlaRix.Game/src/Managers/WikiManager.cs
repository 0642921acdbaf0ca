/*
 * Fetches a recursive Git tree listing from the configured URL and builds a tree of wiki folders
 * and Markdown pages from it. Initialize sends the request and, in a continuation, checks the
 * response, parses it through Prepare, sets Ready and raises OnLoadComplete through the injected
 * Scheduler. Failures raise OnFail directly from the continuation, not through the scheduler.
 * ExploreSpace works out nesting only from slash-separated paths in the flat listing, calling
 * itself once for each folder.
 */
using NorlaRix.Game.Models;
using NorlaRix.Game.Online;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using osu.Framework.Allocation;
using osu.Framework.Logging;
using osu.Framework.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace NorlaRix.Game.Managers
{
    public partial class WikiManager : IDependencyInjectionCandidate
    {
        public bool Ready { get; private set; }
        public string URL { get; }

        public event Action<WikiManager> OnLoadComplete;
        public event Action<string> OnFail;

        /// <summary>
        /// Root of the parsed tree; set by Prepare and only meaningful once Ready is true.
        /// </summary>
        public WikiNode BaseNode { get; private set; }

        /// <summary>
        /// Must be injected before a request completes, since a successful load calls
        /// Scheduler.Add.
        /// </summary>
        [Resolved]
        private Scheduler Scheduler { get; set; }

        public WikiManager(string url)
        {
            URL = url;
        }

        public void Initialize()
        {
            // A completed load is not repeated; only Ready guards this, which is set when parsing
            // succeeds.
            if (Ready)
                return;

            var request = new DeltaWebRequest(HttpMethod.Get, URL, new Dictionary<string, string>()
            {
                { "recursive", "true" }
            });

            // Populate
            request.AsyncPerform()
                   .ContinueWith(_ =>
                   {
                       if (request.Response == null)
                       {
                           OnFail?.Invoke("The server (GitHub) didn't responded");
                           return;
                       }

                       if (request.Response.StatusCode != HttpStatusCode.OK)
                       {
                           OnFail?.Invoke($"The server (GitHub) reported an error {(int)request.Response.StatusCode}");
                           Logger.Log($"The request ({URL}) responded with an error : " + request.Response.StatusCode, LoggingTarget.Performance, LogLevel.Error);
                           Logger.Log("Content :  " + request.GetString(), LoggingTarget.Performance, LogLevel.Error);

                           return;
                       }

                       string json = request.GetString();

                       try
                       {
                           // Any missing key or unexpected shape in the JSON throws here and is
                           // reported through OnFail.
                           Prepare(json);
                       }
                       catch (Exception ex)
                       {
                           OnFail?.Invoke("Couldn't parse the response from the server (GitHub)");
                           Logger.Error(ex, $"Could't parse the response from GitHub ({URL})", LoggingTarget.Performance);
                           return;
                       }

                       // Ready is set before the completion event is scheduled, so handlers
                       // already see it as true.
                       Ready = true;

                       Scheduler.Add(() => OnLoadComplete?.Invoke(this));
                   });
        }

        private void Prepare(string rawJson)
        {
            // Each "tree" entry keeps its path, its type and a raw URL formed by appending the
            // path to General.WikiRawURL.
            var entries = ((JArray)JsonConvert.DeserializeObject<Dictionary<string, object>>(rawJson)["tree"]).Select(element => new GithubTreeStruct()
            {
                Path = element["path"].ToString(),
                Type = element["type"].ToString(),

                Url = General.WikiRawURL + element["path"]
            }).ToList();

            BaseNode = ExploreSpace(string.Empty, entries);
        }

        public static WikiNode ExploreSpace(string url, List<GithubTreeStruct> elements)
        {
            WikiNode node = new(url.Split('/').Last());

            // Depth is the number of path segments. An empty URL also splits into one segment, so
            // the root is forced to depth 0.
            int currentLevel = url.Split('/').Length;

            if (url == "")
            {
                currentLevel = 0;
            }

            string prefix = url == "" ? "" : url + "/";
            // Direct children are entries exactly one segment deeper that share the prefix. For
            // example, at "guides" (depth 1, prefix "guides/") the entry "guides/setup.md" (depth
            // 2) is a child, while "guides/a/b.md" is left to the "guides/a" node.
            var nodes = elements.Where(s => s.Type == "tree" && Level(s.Path) == currentLevel + 1 && s.Path.StartsWith(prefix));
            // Only blobs ending in ".md" become pages; other files are ignored.
            var pages = elements.Where(s => s.Type == "blob" && Level(s.Path) == currentLevel + 1 && s.Path.StartsWith(prefix) && s.Path.EndsWith(".md"));

            foreach (var underlyingNode in nodes)
            {
                node.UnderlyingNodes.Add(
                    ExploreSpace(underlyingNode.Path, elements)
                );
            }

            foreach (var underlyingPage in pages)
            {
                // The page name is the last segment up to its first dot, so "a.b.md" gives "a".
                var name = underlyingPage.Path.Split('/').Last().Split('.').First();
                node.UnderlyingPages.Add(
                    new WikiPage()
                    {
                        Name = name,
                        Url = underlyingPage.Url
                    }
                );
            }

            return node;
        }

        private static int Level(string s) => s.Split('/').Length;

        public readonly struct GithubTreeStruct
        {
            public string Path { get; init; }
            public string Type { get; init; }
            public string Url { get; init; }
        }
    }
}
