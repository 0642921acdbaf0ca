/*
 * Builds the input settings page: a title, a divider, and a vertically scrolling section that
 * lists one rebinding row per lane slot. Load places the section's children at absolute Y
 * positions taken from a running offset. For each of the two lanes it adds a label and five rows.
 * Each row's settings are looked up in InputSettings by composing enum member names from the lane
 * and the slot number.
 */
using System;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums.Settings;
using NorlaRix.Game.Localisation.Strings.Modules;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules.Settings.Pages.Input
{
    /// <summary>
    /// The settings page listing the input bindings for each lane.
    /// </summary>
    public class InputSettingPage : Container
    {
        public ScrollableSection ScrollableSection { get; private set; }

        public InputSettingPage()
        {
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
                Text = SettingsStrings.Input,
                Colour = GameColors.Primary,
                Font = new FontUsage("Varela", 50),
                X = 10,
                Y = 10
            });

            // The divider under the title spans 98% of the page width, centred. Its corner radius
            // is half its 5-unit height, which rounds the ends.
            AddInternal(new Container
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
                    Colour = Colour4.White.Opacity(0.2f)
                }
            });

            // Anchored at the bottom centre, so it sits under the title and divider. Its width of
            // 1040 is wider than the 1000-wide rows it holds.
            AddInternal(ScrollableSection = new ScrollableSection(Direction.Vertical)
            {
                Width = 1040,
                Height = 780,
                Anchor = Anchor.BottomCentre,
                Origin = Anchor.BottomCentre
            });

            // Running vertical position: it grows by 60 after the heading, 50 after each lane
            // label and 60 per row. Traced: heading at 10, Upper label at 70, its rows at 120 to
            // 360, Lower label at 420, its rows at 470 to 710.
            float y = 10;

            ScrollableSection.Add(new SpriteText
            {
                Text = SettingsStrings.Gameplay,
                Colour = GameColors.Secondary,
                Font = new FontUsage("Varela", 50),
                X = 10,
                Y = y
            });
            y += 60;

            // The lane string drives both the localised label choice and the enum member names, so
            // it must match the spelling used in InputSettings.
            foreach (string lane in new[] { "Upper", "Lower" })
            {
                ScrollableSection.Add(new SpriteText
                {
                    Text = lane == "Upper" ? SettingsStrings.Upper : SettingsStrings.Lower,
                    Colour = GameColors.Secondary,
                    Font = new FontUsage("Varela", 40),
                    X = 10,
                    Y = y
                });
                y += 50;

                for (int i = 1; i <= 5; i++)
                {
                    // Enum.Parse throws if no Keyboard member exists for a lane and slot; for
                    // example, KeyboardUpper3 must be defined. Secondary is assigned before Add so
                    // the row builds its gamepad box when loaded.
                    var catcher = new GameInputCatcher
                    {
                        Y = y,
                        X = 10,
                        LabelText = $"{lane} {i}",
                        Primary = Enum.Parse<InputSettings>($"Keyboard{lane}{i}")
                    };

                    // TryParse ignores case here. When no Gamepad member matches, the row stays
                    // keyboard-only.
                    if (Enum.TryParse($"Gamepad{lane}{i}", true, out InputSettings secondary))
                        catcher.Secondary = secondary;

                    ScrollableSection.Add(catcher);
                    y += 60;
                }
            }
        }
    }
}
