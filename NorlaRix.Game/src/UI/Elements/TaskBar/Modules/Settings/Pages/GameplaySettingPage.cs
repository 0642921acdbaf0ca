/*
 * Builds the gameplay settings panel, whose one control edits the track speed stored in
 * GameConfigManager through a slider and a text box. The stored config value is the state both
 * controls share: slider moves are written to it directly, and committed text is parsed, rounded
 * and clamped before being written. Update runs every frame and pulls the stored value back into
 * the slider, then mirrors the slider into the text box while the box is unfocused.
 */
using System;
using System.Globalization;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osuTK.Graphics;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Managers;
using NorlaRix.Game.UI.Elements.TextAreas;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages;

internal partial class GameplaySettingPage : Container
{
    /// <summary>
    /// Injected before Load runs, which reads it to seed the slider.
    /// </summary>
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;


    public GameplaySettingPage()
    {
        // Clips the background box to the rounded corners.
        Masking = true;
        CornerRadius = 10;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Box()
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });
        AddInternal(new SpriteText()
        {
            Text = Localisation.Strings.Modules.SettingsStrings.Gameplay,
            Colour = GameColors.Primary,
            Font = new FontUsage(family: "Varela", size: 50),
            X = 10,
            Y = 10,
            
        });
        // Divider under the title: 98% of the width, centred, and 5 units tall, with a corner
        // radius of half the height.
        AddInternal(new Container()
        {
            Masking = true,
            Y = 60,
            Height = 5,
            Width = 0.98f,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            CornerRadius = 2.5f,
            Child = new Box()
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(0.2f)
            }
        });
        
        AddInternal(new SpriteText()
        {
            X = 10,
            Y = 110,
            Text = Localisation.Strings.Modules.SettingsStrings.TrackSpeed,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Primary,
            Font = new FontUsage(family: "Varela", size: 30),
        });
        AddInternal(new SpriteText()
        {
            X = -10,
            Y = 110,
            Anchor = Anchor.TopRight,
            Origin = Anchor.CentreRight,
            Text = Localisation.Strings.Modules.SettingsStrings.TrackSpeedNotice,
            Colour = GameColors.PrimarySubtle,
            Font = new FontUsage(family: "Varela", size: 20),
        });
        // The slider starts at the stored value, and its range of 0 to 15 matches the clamp
        // applied to text input.
        TrackSpeed = new DDSliderBar<float>()
        {
            Current = new BindableNumber<float>(GameConfigManager.Get<float>(MainSettings.TrackSpeed))
            {
                MinValue = 0,
                MaxValue = 15,
            },
            Width = 0.98f,
            Height = 50,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            Y = 110
        };
        // Every slider change is written straight back to the config.
        TrackSpeed.Current.ValueChanged += s =>
        {
            GameConfigManager.SetValue(MainSettings.TrackSpeed, s.NewValue);
        };
        
        TrackSpeedTextBox = new NorlaRixTextBox()
        {
            Width = 200,
            Height = 50,
            Y = 160,
            X = 10,
            Text = TrackSpeed.Current.Value.ToString("0.0"),
            BackgroundColour = GameColors.Background,
        };

        TrackSpeedTextBox.OnCommit += (sender, text) =>
        {
            // Invariant culture is tried first, so "2.5" parses in any locale; the current culture
            // is the second chance, so "2,5" parses under a comma-decimal locale. Unparseable text
            // leaves the config unchanged.
            if (float.TryParse(sender.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
                || float.TryParse(sender.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
            {
                // Example: "16.27" rounds to 16.3 and clamps to 15, and "-3" clamps to 0. Only the
                // config is set here, and Update carries the value to the slider on the next
                // frame.
                result = Math.Clamp((float)Math.Round(result, 1), 0, 15);
                GameConfigManager.SetValue(MainSettings.TrackSpeed, result);
            }
        };

        AddInternal(TrackSpeed);
        AddInternal(TrackSpeedTextBox);
    }
    
    protected override void Update()
    {
        // The 0.01 tolerance keeps float noise from triggering assignments. Assigning fires the
        // slider's ValueChanged, which writes the same value back to the config.
        if (Math.Abs(TrackSpeed.Current.Value - GameConfigManager.Get<float>(MainSettings.TrackSpeed)) > 0.01f)
        {
            TrackSpeed.Current.Value = GameConfigManager.Get<float>(MainSettings.TrackSpeed);
        }

        // Rewriting the text every frame while the box is focused would overwrite what the user is
        // typing.
        if (!TrackSpeedTextBox.HasFocus)
        {
            TrackSpeedTextBox.Text = TrackSpeed.Current.Value.ToString("0.0", CultureInfo.InvariantCulture);
        }
    }
    /// <summary>
    /// On failure, result is set to the given fallback and false is returned.
    /// </summary>
    private bool TryParseFloat(string text, float fallback, out float result)
    {
        if (float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            return true;

        result = fallback;
        return false;
    }

    public DDSliderBar<float> TrackSpeed { get; set; }
    public NorlaRixTextBox TrackSpeedTextBox { get; set; }
}
