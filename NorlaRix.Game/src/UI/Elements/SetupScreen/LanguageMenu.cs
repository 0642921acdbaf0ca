/*
 * Presents a first-run language picker. A large greeting cycles through translated welcome lines
 * until a language is chosen, and a dropdown of Language values writes the choice into the
 * framework's Locale setting. A choice is accepted only when a matching embedded resource exists
 * or it is EN_GB or DEBUG. Otherwise an alert is shown and the dropdown reverts to the stored
 * locale. The LanguageSet flag is shared between the change handler and TextLoop and stops the
 * rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.Screens;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Configuration;
using osu.Framework.Development;
using osu.Framework.Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Sprites;

namespace NorlaRix.Game.UI.Elements.SetupScreen;

public partial class LanguageMenu : Container
{
    /// <summary>
    /// Set once a language is accepted. TextLoop checks it on entry and inside its delayed text
    /// swap.
    /// </summary>
    public bool LanguageSet { get; set; } = false;
    public SpriteText WelcomeText { get; set; } = null!;
    
    /// <summary>
    /// TextLoop looks greetings up by casting an int index to Language, so the rotation relies on
    /// the keys being the values 0 to Count-1.
    /// </summary>
    public static Dictionary<Language, string> Descriptions { get; } = new()
    {
        { Language.EN_GB, "Welcome to NorlaRix" },
        { Language.FR_FR, "Bienvenue sur NorlaRix" },
        { Language.ES_ES, "Bienvenido a NorlaRix" },
        { Language.JA_JP, "デルタダッシュへようこそ" },
        { Language.RU_RU, "Добро пожаловать в Дельта Дэш" },
        { Language.DE_DE, "Willkommen bei NorlaRix" },
        { Language.ZH_CN, "欢迎来到 NorlaRix" },
    };
    
    /// <summary>
    /// Starts at 0, so the first greeting shown is the one for (Language)0.
    /// </summary>
    private int _textIndex;

    [BackgroundDependencyLoader]
    private void Load(FrameworkConfigManager manager, OverlayManager overlays)
    {
        Anchor = Origin = Anchor.Centre;
        Width = 1920;
        Height = 940;

        AddInternal(WelcomeText = new SpriteText
        {
            Text = Descriptions[(Language)_textIndex],
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre,
            Y = -150,
            Font = new FontUsage("Varela", 100)
        });

        // Must come after WelcomeText is assigned, because TextLoop fades and edits it
        // immediately.
        TextLoop();

        // Subtle language prompt under, text rotation will provide user guidance.
        AddInternal(
        new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
        {
            Text = SetupStrings.ChooseLanguage,
            Width = 1000,
            AutoSizeAxes = Axes.Y,
            Anchor = Anchor.Centre,
            Origin = Anchor.TopCentre,
            Y = -100,
            TextAnchor = Anchor.TopCentre,
            Alpha = 0.8f
        });

        // Options are keyed by each value's description text, with the Language value as the
        // result.
        var options = Enum.GetValues(typeof(Language)).Cast<Language>()
            .ToDictionary(language => language.GetDescription());

        // Release builds drop DEBUG from the choices. Debug builds give it a greeting so the
        // lookup in the change handler finds an entry.
        if (!DebugUtils.IsDebugBuild)
            options.Remove(Language.DEBUG.GetDescription());
        else
            Descriptions.Add(Language.DEBUG, "raw_text");
        
        // The stored locale must be a Language member name, or Enum.Parse throws. The dropdown
        // starts on that value.
        var initialLang = manager.Get<string>(FrameworkSetting.Locale);
        var initialLangEnum = (Language)Enum.Parse(typeof(Language), initialLang);
        
        var languageDropDown = new DropDown<Language>(options, initialLangEnum)
        {
            Width = 900,
            X = -10,
            Y = 100,
            Anchor = Anchor.Centre,
            Origin = Anchor.TopCentre,
            Depth = -1
        };
        
        languageDropDown.OnChange += () =>
        {
            var selectedLanguage = languageDropDown.Selected;
            // For FR_FR this gives "NorlaRix.Game.Localisation.Resources.FR_FR", which is checked
            // with a ".resources" suffix against the embedded resource names.
            const string RESOURCE_BASE = $"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Game.Localisation)}.Resources";
            var resourceName = $"{RESOURCE_BASE}.{selectedLanguage}";
            
            var assembly = Assembly.GetExecutingAssembly();
            
            if ((assembly is not null &&
                 assembly.GetManifestResourceNames().Contains(resourceName + ".resources")) ||
                selectedLanguage == Language.EN_GB ||
                selectedLanguage == Language.DEBUG)
            {
                // Stored as the enum name, matching how the locale is parsed back with Enum.Parse.
                manager.SetValue(FrameworkSetting.Locale, selectedLanguage.ToString());
                LanguageSet = true;
                // Ends any fade in progress and forces full opacity, so the chosen greeting is not
                // left half-faded.
                WelcomeText.FinishTransforms();
                WelcomeText.Alpha = 1;
                WelcomeText.Text = Descriptions[selectedLanguage];
            }
            else
            {
                var lang = manager.Get<string>(FrameworkSetting.Locale);
                var currentLangEnum = (Language)Enum.Parse(typeof(Language), lang);

                overlays.ShowAlert(SettingsStrings.LanguageNotAvailable, 5000, NotificationType.Error);
                // The stored locale read above is the one restored; the revert is deferred through
                // Schedule rather than applied inside this handler.
                Schedule(() => languageDropDown.ChangeSelectedSilently(currentLangEnum));
            }
            // Runs on both branches, so the setting is saved even when the choice was rejected.
            manager.Save();
        };

        AddInternal(languageDropDown);
    }

    /// <summary>
    /// Each cycle lasts 5000 ms: fade out over 1000 ms, swap the text at 1000 ms and fade in over
    /// 1000 ms, then re-run at 5000 ms.
    /// </summary>
    private void TextLoop()
    {
        if (LanguageSet)
            return;
        
        WelcomeText.FadeOut(1000);
        Scheduler.AddDelayed(() =>
        {
            if (LanguageSet)
                return;
            
            // With 7 greetings, index 6 wraps to (6+1)%7 = 0. A debug build has 8 entries, so the
            // index wraps at 8.
            _textIndex = (_textIndex + 1) % Descriptions.Keys.Count;
            WelcomeText.Text = Descriptions[(Language)_textIndex];
        }, 1000);
        Scheduler.AddDelayed(() => WelcomeText.FadeIn(1000), 1000);
        // Reschedules itself; the loop ends at the first call after LanguageSet becomes true.
        Scheduler.AddDelayed(TextLoop, 5000);
    }
}
