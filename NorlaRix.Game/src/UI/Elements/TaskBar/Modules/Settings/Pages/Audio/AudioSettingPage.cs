/*
 * Builds an audio settings panel with a volume slider tied to the framework's universal volume
 * setting, buttons that step the game's audio offset setting, a live readout of that offset, and a
 * toggle for the indicator on an offset visualizer. Every child is created once in Load, after the
 * config managers are injected. Update then polls both managers every frame, pushing the stored
 * volume back into the slider and reformatting the offset text. The slider and the buttons only
 * write to config, so the displayed values always come from what the config managers hold.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Configuration;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Localisation;
using osuTK;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Audio;

public class AudioSettingPage : Container
{

    /// <summary>
    /// Injected by the framework before Load runs, so it is not yet available in the constructor.
    /// </summary>
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; }
    
    [Resolved]
    private FrameworkConfigManager FrameworkConfigManager { get; set; }

    /// <summary>
    /// Assigned in Load and read in Update, so Update depends on Load having run first.
    /// </summary>
    public DDSliderBar<double> VolumeBar { get; private set; } = null!;
    
    public SpriteText CurrentOffset { get; private set; } = null!;

    public AudioSettingPage()
    {
        // Masking together with CornerRadius clips every child to the rounded outline, which gives
        // the full-size background box rounded corners.
        Masking = true;
        CornerRadius = 10;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        AddInternal(new Box
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1
        });

        AddInternal(new SpriteText
        {
            Text = SettingsStrings.Audio,
            Colour = GameColors.Primary,
            Font = new FontUsage("Varela", 50),
            X = 10,
            Y = 10,
        });

        // A thin rounded divider at 98% of the page width, centred under the title.
        AddInternal( new Container
        {
            Masking = true,
            Y = 60,
            Height = 5,
            Width = 0.98f,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            CornerRadius = 2.5f,
            Child = new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = Colour4.White.Opacity(0.2f),
            },
        });
        
        AddInternal(new SpriteText
        {
            X = 10,
            Y = 110,
            Text = SettingsStrings.Volume,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Primary,
            Font = new FontUsage("Varela", 30)
        });
        
        // With a TopRight anchor, X = -10 places the notice 10 units in from the right edge, on
        // the same row as the Volume label.
        AddInternal(new SpriteText
        {
            X = -10,
            Y = 110,
            Anchor = Anchor.TopRight,
            Origin = Anchor.CentreRight,
            Text = SettingsStrings.VolumeNotice,
            Colour = GameColors.PrimarySubtle,
            Font = new FontUsage("Varela", 20)
        });
        
        // The bindable starts from the stored volume, and its 0 to 1 bounds clamp any value set
        // through the slider.
        VolumeBar = new DDSliderBar<double>
        {
            Current = new BindableNumber<double>(FrameworkConfigManager.Get<double>(FrameworkSetting.VolumeUniversal))
            {
                MinValue = 0,
                MaxValue = 1
            },
            Width = 0.98f,
            Height = 50,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            RelativeSizeAxes = Axes.X,
            Y = 110
        };
        // Each slider change is written straight to the framework config, which is the value
        // Update reads back.
        VolumeBar.Current.ValueChanged += delegate(ValueChangedEvent<double> s)
        {
            FrameworkConfigManager.SetValue(FrameworkSetting.VolumeUniversal, s.NewValue);
        };
        AddInternal(VolumeBar);
        
        AddInternal(new SpriteText
        {
            X = 10,
            Y = 200,
            Text = GlobalStrings.Offset,
            Origin = Anchor.CentreLeft,
            Colour = GameColors.Primary,
            Font = new FontUsage("Varela", 30)
        });
        AddInternal(new SpriteText
        {
            X = -10,
            Y = 200,
            Anchor = Anchor.TopRight,
            Origin = Anchor.CentreRight,
            Text = SettingsStrings.OffsetNotice,
            Colour = GameColors.PrimarySubtle,
            Font = new FontUsage("Varela", 20)
        });

        var ddVis = new OffsetVisualizer
        {
            Width = 0.98f,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            Y = 200,
            Height = 90,
            RelativeSizeAxes = Axes.X,
        };
        AddInternal(ddVis);
        
        // Resets the offset to zero; the readout shows the new value on the next Update.
        AddInternal(new UIButton(SettingsStrings.ResetOffset, new Vector2(0, 300), new Vector2(300, 50), GameColors.Primary, delegate
        {
            GameConfigManager.SetValue(MainSettings.AudioOffset, 0f);
        }, Anchor.TopCentre, Anchor.TopCentre)
        {
            IncreaseCTAHighlight = true
        });
        
        // The plus buttons use a TopLeft origin at X = 155 and the minus buttons a TopRight origin
        // at X = -155, so each pair sits on either side of the centre column.
        AddInternal(new UIButton(LocalisableString.Interpolate($"+ 0.1 {GlobalStrings.MilisecondAcronym}"), new Vector2(155, 300), new Vector2(150, 50), Colour4.White, delegate
        {
            // Each step reads the stored offset and writes the adjusted value, so steps
            // accumulate: from 2.5, pressing "- 1" stores 1.5.
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) + 0.1f);
        }, Anchor.TopCentre, Anchor.TopLeft));
        AddInternal(new UIButton(LocalisableString.Interpolate($"- 0.1 {GlobalStrings.MilisecondAcronym}"), new Vector2(-155, 300), new Vector2(150, 50), Colour4.White, delegate
        {
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) - 0.1f);
        }, Anchor.TopCentre, Anchor.TopRight));
        
        
        AddInternal(new UIButton(LocalisableString.Interpolate($"+ 1 {GlobalStrings.MilisecondAcronym}"), new Vector2(155, 355), new Vector2(150, 50), Colour4.White, delegate
        {
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) + 1f);
        }, Anchor.TopCentre, Anchor.TopLeft));
        AddInternal(new UIButton(LocalisableString.Interpolate($"- 1 {GlobalStrings.MilisecondAcronym}"), new Vector2(-155, 355), new Vector2(150, 50), Colour4.White, delegate
        {
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) - 1f);
        }, Anchor.TopCentre, Anchor.TopRight));
        
        AddInternal(new UIButton(LocalisableString.Interpolate($"+ 10 {GlobalStrings.MilisecondAcronym}"), new Vector2(155, 410), new Vector2(150, 50), Colour4.White, delegate
        {
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) + 10f);
        }, Anchor.TopCentre, Anchor.TopLeft));
        AddInternal(new UIButton(LocalisableString.Interpolate($"- 10 {GlobalStrings.MilisecondAcronym}"), new Vector2(-155, 410), new Vector2(150, 50), Colour4.White, delegate
        {
            GameConfigManager.SetValue(MainSettings.AudioOffset, GameConfigManager.Get<float>(MainSettings.AudioOffset) - 10f);
        }, Anchor.TopCentre, Anchor.TopRight));
        
        // No text is set here because Update fills it on every frame.
        AddInternal(CurrentOffset = new SpriteText
        {
            Y = 375,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            Font = new FontUsage("Varela", 30)
        });
        
        AddInternal(new SpriteText
        {
            Y = 430,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            Font = new FontUsage("Varela", 20),
            Text = SettingsStrings.ShowIndicator,
            Colour = GameColors.PrimarySubtle
        });

        // The switch starts in the on state.
        var toggleSwitch = new ToggleSwitch(GameColors.Primary)
        {
            Y = 460,
            Origin = Anchor.TopCentre,
            Anchor = Anchor.TopCentre,
            State = true
        };
        // Each change copies the switch state onto the visualizer's ShowIndicator.
        toggleSwitch.OnChange += delegate
        {
            ddVis.ShowIndicator = toggleSwitch.State;
        };
        AddInternal(toggleSwitch); 
    }

    protected override void Update()
    {
        base.Update();

        // Re-reading the config every frame keeps the slider in step with volume changes made
        // elsewhere. ValueChanged fires only when the value differs, so writing back an unchanged
        // value does not trigger another config write.
        VolumeBar.Current.Value = FrameworkConfigManager.Get<double>(FrameworkSetting.VolumeUniversal);
        // The "0.0" format shows one decimal place, so a stored offset of 3.14 is shown as 3.1.
        CurrentOffset.Text = LocalisableString.Interpolate($"{GlobalStrings.Current}: {GameConfigManager.Get<float>(MainSettings.AudioOffset):0.0} {GlobalStrings.MilisecondAcronym}");
    }
}
