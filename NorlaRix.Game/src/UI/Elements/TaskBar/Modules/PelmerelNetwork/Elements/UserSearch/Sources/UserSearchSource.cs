/*
 * Turns a typed query into user mention suggestions for the chat smart selector. The query-only
 * Search blocks on the web search and then lazily yields one SmartSelection per user returned.
 * Each selection carries a round avatar icon, whose texture loads in the background and is applied
 * on the update thread. A shared CancellationTokenSource ties each run to the avatar loads it
 * starts, so starting a new run cancels the previous run's pending loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorlaRix.Common.Enums.Online;
using NorlaRix.Game;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Online.Chat;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Managers.Auth;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Models.Online.Chat;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.SmartSelector;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Platform;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Elements.UserSearch.Sources;

public class UserSearchSource : ISmartSelectorElement
{
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;
    [Resolved]
    private TextureStore Textures { get; set; } = null!;
    [Resolved]
    private GameHost Host { get; set; } = null!;

    public string DisplayName { get; } = PelmerelNetworkStrings.UserSearch.ToString();
    public MessageIntegrationSmartSelectorType Type { get; } = MessageIntegrationSmartSelectorType.Ping;


    private CancellationTokenSource? _searchCancel;

    /// <summary>
    /// This is an iterator, so nothing runs, including cancelling the previous token, until the
    /// caller starts enumerating.
    /// </summary>
    public IEnumerable<SmartSelection> Search(string query)
    {
        _searchCancel?.Cancel();
        _searchCancel = new CancellationTokenSource();

        // The lookup is capped at 10 users, is not limited to friends, and passes no AuthManager,
        // so the request goes out without the session token.
        var task = Search(query, 10, friends: false, orderBy: 0, orderDirection: 0);

        // Enumerating blocks the calling thread until the web request finishes.
        task.WaitSafely();

        var results = task.Result;

        // A null list, an empty list or a cancelled token in the field all end the sequence with
        // no items.
        if (results is null || _searchCancel.IsCancellationRequested || results.Count == 0) yield break;

        foreach (var r in results)
        {
            // The sprite stays invisible until its avatar texture arrives.
            var spr = new Sprite
            {
                RelativeSizeAxes = Axes.Both,
                FillMode = FillMode.Fill,
                Alpha = 0
            };

            var container = new Container
            {
                Size = new Vector2(30),
                Masking = true,
                CornerRadius = 15,
                Child = spr
            };

            // Any status outside these four uses the offline colour.
            var borderColour = r.Presence.Status switch
            {
                UserStatus.Offline => GameColors.OfflineColor,
                UserStatus.Afk => GameColors.AfkColor,
                UserStatus.Dnd => GameColors.DndColor,
                UserStatus.Online => GameColors.OnlineColor,
                _ => GameColors.OfflineColor
            };

            // Only users who are not offline get a coloured border.
            if (r.Presence.Status != UserStatus.Offline)
            {
                container.BorderColour = borderColour;
                container.BorderThickness = 2;
            }

            // Cancelling this token, which the next run does, stops avatar loads that are still
            // pending, and any failed or cancelled load leaves the sprite hidden.
            Textures.GetAsync(ApiUris.UserAvatar(r.ID), _searchCancel.Token).ContinueWith(t =>
            {
                if (!t.IsCompletedSuccessfully) return;

                var texture = t.Result;
                // The texture is set inside the update thread's scheduler, not on the
                // continuation's thread.
                Host.UpdateThread.Scheduler.Add(() =>
                {
                    spr.Texture = texture;
                    spr.FadeIn(100);
                });
            });

            // For example, " Ann Lee " becomes "ann_lee", so the name contains no spaces for
            // matching.
            var name = r.Name.ToLowerInvariant().Trim().Replace(" ", "_");

            yield return new SmartSelection
            {
                FullSourceName = name,
                DisplayName = r.Name,
                Label = r.Roles?.FirstOrDefault(),
                Icon = container,
                Source = DisplayName,
                Value = $"<ping:{r.ID}>",
                SearchableValue = name
            };
        }
    }
    /// <summary>
    /// Friends are those of the signed-in user, so that search is sent with the session's token.
    /// </summary>
    public async Task<List<User>?> Search(string query, int limit, bool friends, int orderBy, int orderDirection, AuthManager? authManager = null)
    {
        var request = new DeltaWebRequest(HttpMethod.Get, ApiUris.User("search"), new Dictionary<string, string>
        {
            { "query", query },
            { "limit", limit.ToString() },
            { "friends", friends ? "1" : "0" },
            { "order_by", orderBy.ToString() },
            { "order_direction", orderDirection.ToString() }
        });
        // The request is authenticated only when a manager is passed in.
        if (authManager != null)
            await authManager.AuthentifyWebRequest(request);
        
        return await request.GetJson<List<User>>(false);
    }
}
