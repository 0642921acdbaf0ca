using System;
using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.System
{
    /// <summary>
    /// Holds every shared interface text as a TranslatableString pairing a lookup key with the
    /// English fallback, which is shown when the current language has no entry for that key. The
    /// property-based texts are built once when the type is first used and then shared;
    /// DeletePrompt and ExternalLinkWarning build a new string on each call because their argument
    /// fills the {0} placeholder. The Description attributes tell translators where each text
    /// appears, so keep them accurate when a text's meaning changes.
    /// </summary>
    public static class GlobalStrings
    {
        /// <summary>
        /// Built from nameof so the prefix follows the namespace and class name, and it stays a
        /// compile-time constant because every part is a constant. This yields
        /// "NorlaRix.Game.Localisation.Strings.System.GlobalStrings". Renaming the class or any
        /// namespace segment changes every key this class produces. Existing translation entries
        /// stored under the old prefix would then no longer match, and the English fallbacks would
        /// show instead.
        /// </summary>
        private const string PREFIX = $"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Localisation)}.{nameof(Strings)}.{nameof(System)}.{nameof(GlobalStrings)}";

        /// <summary>
        /// "Yes"
        /// </summary>
        [Description("Yes Global String")]
        public static LocalisableString Yes { get; } = new TranslatableString(GetKey("Yes"), "Yes");

        /// <summary>
        /// "No"
        /// </summary>
        [Description("No Global String")]
        public static LocalisableString No { get; } = new TranslatableString(GetKey("No"), "No");

        /// <summary>
        /// "Ok"
        /// </summary>
        [Description("Ok Global String")]
        public static LocalisableString Ok { get; } = new TranslatableString(GetKey("Ok"), "Ok");

        /// <summary>
        /// "Cancel"
        /// </summary>
        [Description("Cancel Global String")]
        public static LocalisableString Cancel { get; } = new TranslatableString(GetKey("Cancel"), "Cancel");

        /// <summary>
        /// "Back"
        /// </summary>
        [Description("Back Global String")]
        public static LocalisableString Back { get; } = new TranslatableString(GetKey("Back"), "Back");

        /// <summary>
        /// "Continue"
        /// </summary>
        [Description("Continue Global String")]
        public static LocalisableString Continue { get; } = new TranslatableString(GetKey("Continue"), "Continue");

        /// <summary>
        /// "Retry"
        /// </summary>
        [Description("Retry Global String")]
        public static LocalisableString Retry { get; } = new TranslatableString(GetKey("Retry"), "Retry");

        /// <summary>
        /// "Pause"
        /// </summary>
        [Description("Audio Pause Global String")]
        public static LocalisableString AudioPause { get; } = new TranslatableString(GetKey("Pause"), "Pause");

        /// <summary>
        /// "Play"
        /// </summary>
        [Description("Audio Play Global String")]
        public static LocalisableString AudioPlay { get; } = new TranslatableString(GetKey("AudioPlay"), "Play");

        /// <summary>
        /// "Stop"
        /// </summary>
        [Description("Audio Stop Global String")]
        public static LocalisableString AudioStop { get; } = new TranslatableString(GetKey("AudioStop"), "Stop");

        /// <summary>
        /// "Previous"
        /// </summary>
        [Description("Audio Next Global String")]
        public static LocalisableString AudioPrevious { get; } = new TranslatableString(GetKey("AudioPrevious"), "Previous");

        /// <summary>
        /// "Next"
        /// </summary>
        [Description("Next Global String")]
        public static LocalisableString Next { get; } = new TranslatableString(GetKey("Next"), "Next");

        /// <summary>
        /// "Play"
        /// </summary>
        [Description("Play Global String")]
        public static LocalisableString Play { get; } = new TranslatableString(GetKey("Play"), "Play");

        /// <summary>
        /// "Edit"
        /// </summary>
        [Description("Edit Global String")]
        public static LocalisableString Edit { get; } = new TranslatableString(GetKey("Edit"), "Edit");

        /// <summary>
        /// "Exit"
        /// </summary>
        [Description("Exit Global String")]
        public static LocalisableString Exit { get; } = new TranslatableString(GetKey("Exit"), "Exit");

        /// <summary>
        /// "Difficulty Rating"
        /// </summary>
        [Description("Difficulty Stat Rating Global String")]
        public static LocalisableString DifficultyRating { get; } = new TranslatableString(GetKey("DifficultyRating"), "Difficulty Rating");

        /// <summary>
        /// "Speed"
        /// </summary>
        [Description("Speed Stat Global String")]
        public static LocalisableString Speed { get; } = new TranslatableString(GetKey("Speed"), "Speed");

        /// <summary>
        /// "Health"
        /// </summary>
        [Description("Health Stat Global String")]
        public static LocalisableString Health { get; } = new TranslatableString(GetKey("Health"), "Health");

        /// <summary>
        /// "Sensivity"
        /// </summary>
        [Description("Sensivity Stat Global String")]
        public static LocalisableString Sensivity { get; } = new TranslatableString(GetKey("Sensivity"), "Sensivity");

        /// <summary>
        /// "Accuracy"
        /// </summary>
        [Description("Accuracy Stat Global String")]
        public static LocalisableString Accuracy { get; } = new TranslatableString(GetKey("Accuracy"), "Accuracy");

        /// <summary>
        /// "Score"
        /// </summary>
        [Description("Score Stat Global String")]
        public static LocalisableString Score { get; } = new TranslatableString(GetKey("Score"), "Score");

        /// <summary>
        /// "Failed"
        /// </summary>
        [Description("Failed Global String")]
        public static LocalisableString Failed { get; } = new TranslatableString(GetKey("Failed"), "Failed");

        /// <summary>
        /// "Quit"
        /// </summary>
        [Description("Quit Global String")]
        public static LocalisableString Quit { get; } = new TranslatableString(GetKey("Quit"), "Quit");

        /// <summary>
        /// "Resume"
        /// </summary>
        [Description("Resume Global String")]
        public static LocalisableString Resume { get; } = new TranslatableString(GetKey("Resume"), "Resume");

        /// <summary>
        /// "Artist"
        /// </summary>
        [Description("Artist Global String")]
        public static LocalisableString Artist { get; } = new TranslatableString(GetKey("Artist"), "Artist");

        /// <summary>
        /// "Title"
        /// </summary>
        [Description("Title Global String")]
        public static LocalisableString Title { get; } = new TranslatableString(GetKey("Title"), "Title");

        /// <summary>
        /// "Ready"
        /// </summary>
        [Description("Ready Global String")]
        public static LocalisableString Ready { get; } = new TranslatableString(GetKey("Ready"), "Ready");

        /// <summary>
        /// "Replay"
        /// </summary>
        [Description("Replay Global String")]
        public static LocalisableString Replay { get; } = new TranslatableString(GetKey("Replay"), "Replay");

        /// <summary>
        /// "Flawless" (Hitjudgement pass)
        /// </summary>
        [Description("Flawless Hit Global String")]
        public static LocalisableString Flawless { get; } = new TranslatableString(GetKey("Flawless"), "Flawless");

        /// <summary>
        /// "Perfect" (Hitjudgement pass)
        /// </summary>
        [Description("Perfect Hit Global String")]
        public static LocalisableString Perfect { get; } = new TranslatableString(GetKey("Perfect"), "Perfect");

        /// <summary>
        /// "Great" (Hitjudgement good)
        /// </summary>
        [Description("Great Hit Global String")]
        public static LocalisableString Great { get; } = new TranslatableString(GetKey("Great"), "Great");

        /// <summary>
        /// "Fair" (HItjudgement Meh)
        /// </summary>
        [Description("Fair Hit Global String")]
        public static LocalisableString Fair { get; } = new TranslatableString(GetKey("Fair"), "Fair");

        /// <summary>
        /// "Poor" (Hitjudgement Fail)
        /// </summary>
        [Description("Poor Hit Global String")]
        public static LocalisableString Poor { get; } = new TranslatableString(GetKey("Poor"), "Poor");


        /// <summary>
        /// "Miss"
        /// </summary>
        [Description("Miss Hit Global String")]
        public static LocalisableString Miss { get; } = new TranslatableString(GetKey("Miss"), "Miss");

        /// <summary>
        /// "Could not check beatmap availability."
        /// </summary>
        [Description("Couldn't check map avail Global String")]
        public static LocalisableString CouldNotCheckMap { get; } = new TranslatableString(GetKey("CouldNotCheckMap"), "Could not check beatmap availability.");

        /// <summary>
        /// "If you see this message, please contact a developer."
        /// </summary>
        [Description("Bug Warn Global String")]
        public static LocalisableString BugWarnContactDev { get; } = new TranslatableString(GetKey("BugWarnContactDev"), "If you see this message, please contact a developer.");

        /// <summary>
        /// "Clear"
        /// </summary>
        [Description("Clear Global String")]
        public static LocalisableString Clear { get; } = new TranslatableString(GetKey("Clear"), "Clear");

        /// <summary>
        /// "Delete"
        /// </summary>
        [Description("Delete Global String")]
        public static LocalisableString Delete { get; } = new TranslatableString(GetKey("Delete"), "Delete");
        

        /// <summary>
        /// "Are you sure you want to delete {0}?"
        /// </summary>
        [Description("Text Prompt when deleting something, {0} being the name of the item")]
        public static LocalisableString DeletePrompt(string item) => new TranslatableString(GetKey("DeletePrompt"), @"Are you sure you want to delete {0}?\nThis cannot be undone.", item);

        /// <summary>
        /// "An unknown Error occured"
        /// </summary>
        [Description("Unknown Error Global String")]
        public static LocalisableString UnknownError { get; } = new TranslatableString(GetKey("UnknownError"), "An unknown Error occured");

        /// <summary>
        /// "An error occured, and has been reported to the devs"
        /// </summary>
        [Description("Error Occured Reported Global String")]
        public static LocalisableString ErrorOccured { get; } = new TranslatableString(GetKey("ErrorOccured"), "An error occured, and has been reported to the devs");

        /// <summary>
        /// "Are you sure you want to open {0}?"
        /// </summary>
        [Description("Openning an external link warning message")]
        public static LocalisableString ExternalLinkWarning(string uri) => new TranslatableString(GetKey("ExternalLinkWarning"), "You are about to open an external link. Are you sure you want to open {0}?", uri);

        /// <summary>
        /// "External Link"
        /// </summary>
        [Description("External Link Global String")]
        public static LocalisableString ExternalLink { get; } = new TranslatableString(GetKey("ExternalLink"), "External Link");

        /// <summary>
        /// "Unsupported File"
        /// </summary>
        [Description("Unsupported file Global String")]
        public static LocalisableString UnsupportedFile { get; } = new TranslatableString(GetKey("UnsupportedFile"), "Unsupported File");

        /// <summary>
        /// "Are you sure you want to exit?"
        /// </summary>
        [Description("Exit Confirm desc Global String")]
        public static LocalisableString ExitConfirm { get; } = new TranslatableString(GetKey("ExitConfirm"), "Are you sure you want to exit?");

        /// <summary>
        /// "Difficulty"
        /// </summary>
        [Description("Difficulty Global String")]
        public static LocalisableString Difficulty { get; } = new TranslatableString(GetKey("Difficulty"), "Difficulty");

        /// <summary>
        /// "Path"
        /// </summary>
        [Description("Path Global String")]
        public static LocalisableString Path { get; } = new TranslatableString(GetKey("Path"), "Path");

        /// <summary>
        /// "Text"
        /// </summary>
        [Description("Text Global String")]
        public static LocalisableString Text { get; } = new TranslatableString(GetKey("Text"), "Text");

        /// <summary>
        /// "Font"
        /// </summary>
        [Description("Font Global String")]
        public static LocalisableString Font { get; } = new TranslatableString(GetKey("Font"), "Font");

        /// <summary>
        /// "BPM"
        /// </summary>
        [Description("Bpm Event Global String")]
        public static LocalisableString Bpm { get; } = new TranslatableString(GetKey("Bpm"), "BPM");

        /// <summary>
        /// "Fever"
        /// </summary>
        [Description("Fever Event Global String")]
        public static LocalisableString Fever { get; } = new TranslatableString(GetKey("Fever"), "Fever");

        /// <summary>
        /// "Mapper"
        /// </summary>
        [Description("Mapper Global String")]
        public static LocalisableString Mapper { get; } = new TranslatableString(GetKey("Mapper"), "Mapper");

        /// <summary>
        /// "NorlaRix"
        /// </summary>
        [Description("Game Title Global String")]
        public static LocalisableString GameTitle { get; } = new TranslatableString(GetKey("GameTitle"), "NorlaRix");

        /// <summary>
        /// "by"
        /// </summary>
        [Description("By [...] Global String")]
        public static LocalisableString By { get; } = new TranslatableString(GetKey("By"), "by");

        /// <summary>
        /// "Combo"
        /// </summary>
        [Description("Combo Global String")]
        public static LocalisableString Combo { get; } = new TranslatableString(GetKey("Combo"), "Combo");

        /// <summary>
        /// "Loading..."
        /// </summary>
        [Description("Loading Global String")]
        public static LocalisableString Loading { get; } = new TranslatableString(GetKey("Loading"), "Loading...");
        
        /// <summary>
        /// "Error" (as a title for "Error [...]")
        /// </summary>
        [Description("Error Global String")]
        public static LocalisableString Error { get; } = new TranslatableString(GetKey("Error"), "Error");


        /// <summary>
        /// "Unreachable"
        /// </summary>
        [Description("Unreachable Global String")]
        public static LocalisableString Unreachable { get; } = new TranslatableString(GetKey("Unreachable"), "Unreachable");

        /// <summary>
        /// "Username"
        /// </summary>
        [Description("Username Global String")]
        public static LocalisableString Username { get; } = new TranslatableString(GetKey("Username"), "Username");

        /// <summary>
        /// "Save"
        /// </summary>
        [Description("Save Global String")]
        public static LocalisableString Save { get; } = new TranslatableString(GetKey("Save"), "Save");

        /// <summary>
        /// "Submit"
        /// </summary>
        [Description("Submit Global String")]
        public static LocalisableString Submit { get; } = new TranslatableString(GetKey("Submit"), "Submit");

        /// <summary>
        /// "Unavailable"
        /// </summary>
        [Description("Unavailable Global String")]
        public static LocalisableString Unavailable { get; } = new TranslatableString(GetKey("Unavailable"), "Unavailable");

        /// <summary>
        /// "You are offline, please login/register"
        /// </summary>
        [Description("Require Login Global String")]
        public static LocalisableString RequireLogin { get; } = new TranslatableString(GetKey("RequireLogin"), "You are offline, please login/register");

        /// <summary>
        /// "This beatmap cannot be downloaded"
        /// </summary>
        [Description("Cannot be downloaded Global String")]
        public static LocalisableString CannotBeDownloaded { get; } = new TranslatableString(GetKey("CannotBeDownloaded"), "This beatmap cannot be downloaded");

        /// <summary>
        /// Keys take the form PREFIX:item, e.g. GetKey("Yes") gives
        /// "NorlaRix.Game.Localisation.Strings.System.GlobalStrings:Yes". In osu!framework's
        /// lookup, the part before the colon selects the resource set and the part after it selects
        /// the entry. The item name, not the property name, is what a translation is stored under.
        /// Renaming a property is harmless, but changing an item string orphans its translations.
        /// Two properties given the same item share one translation entry. The method reads only a
        /// constant, so the property initializers above can call it even though it is declared
        /// after them.
        /// </summary>
        private static string GetKey(string item) => $"{PREFIX}:{item}";

        /// <summary>
        /// "Length"
        /// </summary>
        [Description("Length Global String")]
        public static LocalisableString Length { get; } = new TranslatableString(GetKey("Length"), "Length");

        /// <summary>
        /// "Max Combo"
        /// </summary>
        [Description("Max Combo Global String")]
        public static LocalisableString MaxCombo { get; } = new TranslatableString(GetKey("MaxCombo"), "Max Combo");

        /// <summary>
        /// "Ascending"
        /// </summary>
        [Description("Ascending Global String")]
        public static LocalisableString Ascending { get; } = new TranslatableString(GetKey("Ascending"), "Ascending");

        /// <summary>
        /// "Descending" 
        /// </summary>
        [Description("Descending Global String")]
        public static LocalisableString Descending { get; } = new TranslatableString(GetKey("Descending"), "Descending");

        /// <summary>
        /// "Nothing found"
        /// </summary>
        [Description("Nothing found Global String")]
        public static LocalisableString NothingFound { get; } = new TranslatableString(GetKey("NothingFound"), "Nothing found");

        /// <summary>
        /// "Close"
        /// </summary>
        [Description("Close Global String")]
        public static LocalisableString Close { get; } = new TranslatableString(GetKey("Close"), "Close");

        /// <summary>
        /// "Offset"
        /// </summary>
        [Description("Offset Global String")]
        public static LocalisableString Offset { get; } = new TranslatableString(GetKey("Offset"), "Offset");

        /// <summary>
        /// "ms"
        /// </summary>
        [Description("Milisecond Acronym (ms for miliseconds) Global String")]
        public static LocalisableString MilisecondAcronym { get; } = new TranslatableString(GetKey("MilisecondAcronym"), "ms");

        /// <summary>
        /// "Current"
        /// </summary>
        [Description("Current Global String")]
        public static LocalisableString Current { get; } = new TranslatableString(GetKey("Current"), "Current");

        /// <summary>
        /// "Password"
        /// </summary>
        [Description("Password Global String")]
        public static LocalisableString Password { get; } = new TranslatableString(GetKey("Password"), "Password");

        /// <summary>
        /// "Rename"
        /// </summary>
        [Description("Rename Global String")]
        public static LocalisableString Rename { get; } = new TranslatableString(GetKey("Rename"), "Rename");

        /// <summary>
        /// "Rank"
        /// </summary>
        [Description("Advanced Tab Button on Ranking Screen")]
        public static LocalisableString Rank { get; } = new TranslatableString(GetKey("Rank"), "Rank");

        /// <summary>
        /// "Proceed"
        /// </summary>
        [Description("Litteral 'Proceed' global string")]
        public static LocalisableString Proceed { get; } = new TranslatableString(GetKey("Proceed"), "Proceed");

        /// <summary>
        /// "Value"
        /// </summary>
        [Description("Litteral 'Value' global string")]
        public static LocalisableString Value { get; } = new TranslatableString(GetKey("Value"), "Value");
    }
}
