/*
 * Builds a rounded settings page that lays out a four-column status sheet. The columns are labels,
 * then their values, then storage labels, then storage values, each column restarting at y = 70 so
 * rows line up at 35-px steps. The three server rows send web requests, and the disk-size row
 * starts a long-running task; each later writes its result into a text created here with a loading
 * placeholder. The update-feed dropdown is bound to the config value, writes every change back to
 * it and rewrites the explanation text and colour beneath it. The map and set counts are added in
 * a scheduled callback, which reads MapManager after loading has finished.
 */
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Constants.Online;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.Online;
using NorlaRix.Game.Platform.Providers;
using NorlaRix.Game.Utils;
using osuTK.Graphics;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages;

public partial class HomepageSettingPage : Container
{
    private readonly SpriteText _pingText;

    [Resolved]
    private IPlatformProvider PlatformProvider { get; set; }

    [Resolved]
    private ModulesOverlay Modules { get; set; }

    [Resolved] 
    private OnlineClient OnlineClient { get; set; }

    [Resolved] 
    private MapManager MapManager { get; set; }

    public HomepageSettingPage()
    {
        // Masking is what makes CornerRadius clip the children, including the full-size background
        // box, to the rounded shape.
        Masking = true;

        CornerRadius = 10;
    }

    [BackgroundDependencyLoader]
    private void Load(GameBase gameBase, GameConfigManager configManager)
    {
        // Added first, so later children with the same depth draw on top of it.
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });

        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.Homepage,
            Colour = GameColors.Primary,
            Font = new FontUsage("Varela", 50),
            X = 10,
            Y = 10
        });

        // Horizontal divider under the title, 98% of the page width, centred.
        AddInternal(new Container
        {
            Masking = true,
            Y = 60,
            Height = 5,
            Width = .98f,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            CornerRadius = 2.5f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(.2f)
            }
        });
        
        // Vertical divider down the page centre; the value columns are anchored to this centre
        // line, to its left or right.
        AddInternal(new Container
        {
            Masking = true,
            Y = 70,
            Width = 5,
            Height = 770,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            CornerRadius = 2.5f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(.2f)
            }
        });

        // Running row top for the left label column, 35 px per row: storage 70, online 105, auth
        // 140, client version 175, button row 210.
        float y = 70;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.StorageStatus,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
        });

        y += 35;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.OnlineStatus,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
        });

        y += 35;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.AuthStatus,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
        });

        y += 35;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.ClientVersion,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
        });
        
        y += 35;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.Discord,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
        });

        // The button row and the update-policy row get 7.5 px of extra gap, so update policy sits
        // at 252.5 and the explanation text at 295.
        y += 35 + 7.5f;

        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.UpdatePolicy,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
        });

        y += 35 + 7.5f;

        TextFlowContainer label;

        // Half-width flow text with automatic height; it is written only by the dropdown's
        // OnChange handler below.
        AddInternal(label = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30))
        {
            X = 10,
            Y = y,
            Width = .5f,
            RelativeSizeAxes = Axes.X,
            Padding = new MarginPadding { Right = 10 },
            AutoSizeAxes = Axes.Y,
        });

        // Second column restarts at 70. X = -10 with TopCentre anchor and TopRight origin
        // right-aligns each value just left of the centre divider.
        y = 70;

        // Order matches the storage, online and auth label rows. The auth entry requests the
        // realm's OpenID discovery document rather than the bare server address.
        string[] hosts = [OnlineHttpConstants.StorageServer, OnlineHttpConstants.GatewayServer, OnlineHttpConstants.AuthServer + $"/realms/{OnlineHttpConstants.Realm}/.well-known/openid-configuration"];

        foreach (string host in hosts)
        {
            var req = new DeltaWebRequest(HttpMethod.Get, host);

            SpriteText serverStatus = new SpriteText
            {
                Text = Localisation.Strings.System.GlobalStrings.Loading,
                Font = new FontUsage("Varela", 30),
                Colour = Colour4.Gray,
                X = -10,
                Y = y,
                Anchor = Anchor.TopCentre,
                Origin = Anchor.TopRight
            };

            // Advanced before the request finishes, so each status text keeps its own row whatever
            // order the responses arrive in.
            y += 35;

            AddInternal(serverStatus);

            // The callback is given this drawable's Scheduler along with it. It only changes its
            // own captured status text.
            req.PerformDelegate(() =>
            {
                HttpResponseMessage? resp = req.Response;

                // Only exactly 200 counts as reachable; no response, a redirect, or any other 2xx
                // such as 204 shows red.
                if (resp is null || resp.StatusCode != HttpStatusCode.OK)
                {
                    serverStatus.Text = Localisation.Strings.System.ServerStrings.ServerUnreachable;

                    serverStatus.Colour = Colour4.Red;
                }
                else
                {
                    serverStatus.Text = Localisation.Strings.System.GlobalStrings.Ok;
                    serverStatus.Colour = Colour4.LimeGreen;
                }
            }, Scheduler);
        }

        // After three pings y is 175, the client-version row.
        AddInternal(new SpriteText
        {
            Text = General.Version,
            Font = new FontUsage("Varela", 30),
            X = -10,
            Y = y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Colour = Colour4.LimeGreen
        });
        
        y += 35;
        
        // Raised 2.5 px relative to the 210 row to line the button up with the label text.
        AddInternal(new UIButton("Discord", new osuTK.Vector2(-10, y - 2.5f), new osuTK.Vector2(100, 35), new Colour4(114, 137, 218, 255), () =>
        {
            gameBase.Open("https://discord.gg/example");
        }, Anchor.TopCentre, Anchor.TopRight));
        
        y += 35;
        
        Bindable<UpdateFeed> updateFeed = configManager.GetBindable<UpdateFeed>(MainSettings.UpdateFeed);

        // Keys are the enum member names, so the dropdown lists each UpdateFeed value by name.
        var updateFeedDropDown = new DropDown<UpdateFeed>(
            Enum.GetValues<UpdateFeed>().ToDictionary(Enum.GetName, s => s), updateFeed)
        {
            X = -10,
            Y = y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopRight,
            Width = 260,
            Height = 50
        };

        // Writes the selection back to config, then picks explanation text and colour. Major and
        // Mandatory share the secondary colour. An enum value outside the four cases throws.
        updateFeedDropDown.OnChange += () =>
        {
            configManager.SetValue(MainSettings.UpdateFeed, updateFeedDropDown.Selected);
            label.Text = updateFeedDropDown.Selected switch
            {
                UpdateFeed.Latest => Localisation.Strings.Modules.SettingsStrings.LatestUpdateFeedExplanation,
                UpdateFeed.Major => Localisation.Strings.Modules.SettingsStrings.MajorUpdateFeedExplanation,
                UpdateFeed.Mandatory => Localisation.Strings.Modules.SettingsStrings.MandatoryUpdateFeedExplanation,
                UpdateFeed.Disabled => Localisation.Strings.Modules.SettingsStrings.DisabledUpdateFeedExplanation,
                _ => throw new ArgumentOutOfRangeException()
            };

            label.Colour = updateFeedDropDown.Selected switch
            {
                UpdateFeed.Latest => Colour4.LimeGreen,
                UpdateFeed.Major => GameColors.Secondary,
                UpdateFeed.Mandatory => GameColors.Secondary,
                UpdateFeed.Disabled => Colour4.Red,
                _ => throw new ArgumentOutOfRangeException()
            };
        };

        AddInternal(updateFeedDropDown);

        // Re-applies the current selection once the dropdown has loaded. Since the explanation
        // text is set only in OnChange, this is the path by which it can get text before the user
        // picks anything.
        updateFeedDropDown.OnLoadComplete += _ => { updateFeedDropDown.ChangeSelected(updateFeedDropDown.Selected); };

        // Third column: labels placed just right of the centre divider (TopCentre anchor, TopLeft
        // origin, X = 10).
        y = 70;

        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.FolderSize,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopLeft
        });
        
        y += 35;

        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.AvailableSpace,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopLeft
        });
        
        y += 35;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.TotalMaps,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopLeft
        });
        
        y += 35;
        
        AddInternal(new SpriteText
        {
            Text = Localisation.Strings.Modules.SettingsStrings.TotalSets,
            Font = new FontUsage("Varela", 30),
            X = 10,
            Y = y,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopLeft
        });

        // Fourth column, right-aligned 10 px from the page's right edge.
        y = 70;

        SpriteText used;

        AddInternal(used = new SpriteText
        {
            Text = Localisation.Strings.System.GlobalStrings.Loading,
            Font = new FontUsage("Varela", 30),
            X = -10,
            Y = y,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Colour = Colour4.LimeGreen
        });

        // The directory walk runs off the update thread. Its result is passed back through
        // Schedule, so the text is changed from the drawable's own scheduler.
        TaskUtils.LongRun(() =>
        {
            var dir = new DirectoryInfo(PlatformProvider.GamePath);

            var size = IOUtils.GetSizeSuffix(IOUtils.GetDirectorySize(dir));

            Schedule(() => used.Text = size);
        });

        y += 35;

        // Computed synchronously while loading. The path passed is the part of GamePath before its
        // first whitespace.
        AddInternal(new SpriteText
        {
            Text = IOUtils.GetSizeSuffix(IOUtils.GetTotalFreeSpace(PlatformProvider.GamePath.Split()[0])),
            Font = new FontUsage("Varela", 30),
            X = -10,
            Y = y,
            Anchor = Anchor.TopRight,
            Origin = Anchor.TopRight,
            Colour = Colour4.LimeGreen
        });

        // Runs after loading; y is captured by reference and still 105 here. The two rows
        // therefore land at 140 and 175, matching the total-maps and total-sets labels.
        Schedule(() =>
        {
            y += 35;

            // Sums beatmaps across all sets; with no sets the text is 0.
            AddInternal(new SpriteText
            {
                Text = MapManager.BeatmapSets.Sum(s => s.Beatmaps.Count).ToString(),
                Font = new FontUsage("Varela", 30),
                X = -10,
                Y = y,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Colour = Colour4.LimeGreen
            });
        
            y += 35;
            AddInternal(new SpriteText
            {
                Text = MapManager.BeatmapSets.Count.ToString(),
                Font = new FontUsage("Varela", 30),
                X = -10,
                Y = y,
                Anchor = Anchor.TopRight,
                Origin = Anchor.TopRight,
                Colour = Colour4.LimeGreen
            });
        });
    }
}
