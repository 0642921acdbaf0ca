/*
 * Holds the map-management texts as static LocalisableString members, each a TranslatableString
 * that pairs a lookup key with an English fallback. Fixed texts are properties built once and
 * shared. Texts that carry a map name, screen name or count are methods that build a new
 * TranslatableString on each call and pass the values as format arguments. Every key comes from
 * getKey, which puts PREFIX before the item name, so all entries of this class share one key
 * prefix. The Description attributes are metadata only and do not change what is displayed; the
 * second constructor argument is the visible English text.
 */
using System.ComponentModel;
using osu.Framework.Localisation;

// ReSharper disable once CheckNamespace
namespace NorlaRix.Game.Localisation.Strings.System;

/// <summary>
/// Localisable strings for NorlaRix map management.
/// </summary>
public static class MapManagerStrings
{
    /// <summary>
    /// This matches the class's full namespace and name. Changing it, or any item name passed to
    /// getKey, changes the keys, and translations stored under the old keys then stop matching,
    /// which leaves the English fallback on screen.
    /// </summary>
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.System.MapManagerStrings";

    //InGame, not Online

    [Description(@"Error wile loading video Alert")]
    public static LocalisableString LoadVideoError { get; } = new TranslatableString(getKey(@"LoadVideoError"), @"Error while loading video");

    /// <summary>
    /// A property initialiser like this one runs once, when the class is first touched, so every
    /// caller gets the same TranslatableString instance. The language lookup happens later, where
    /// the string is displayed.
    /// </summary>
    [Description(@"Alert when trying to delete only map in collection")]
    public static LocalisableString DeleteOnlyMapError { get; } = new TranslatableString(getKey(@"DeleteOnlyMapError"), @"You don't want to delete your only map, do you ? please download another map before");

    [Description(@"Alert when trying to Temper with a map outside NorlaRix")]
    public static LocalisableString MapTemperingWarn { get; } = new TranslatableString(getKey(@"MapTemperingWarn"), @"Something went wrong in the maps, it is not recommanded to touch dd files out of editor");

    /// <summary>
    /// Here and throughout, the item name given to getKey matches the property name, which keeps
    /// keys unique inside the class; two members passing the same item name would share one
    /// translation.
    /// </summary>
    [Description(@"Alert when Database is corrupted")]
    public static LocalisableString DatabaseCorrupted { get; } = new TranslatableString(getKey(@"DatabaseCorrupted"), @"Something went wrong in the database and must be reseted");

    [Description(@"Alert when a set has been updated")]
    public static LocalisableString SetUpdated { get; } = new TranslatableString(getKey(@"SetUpdated"), @"BeatmapSet updated");

    [Description(@"Alert when a set is being tried to be uploaded while another is being uploaded")]
    public static LocalisableString MapUploadInProgressError { get; } = new TranslatableString(getKey(@"MapUploadInProgressError"), @"You can't upload a map while another one is uploading");

    [Description(@"Alert Login error when trying to upload a map without being logged in")]
    public static LocalisableString MapUploadLoginError { get; } = new TranslatableString(getKey(@"MapUploadLoginError"), @"You must be logged in to upload a map");

    //Online

    [Description(@"Label wyen map is being prepared to be uploaded")]
    public static LocalisableString PreparingMapUpload { get; } = new TranslatableString(getKey(@"PreparingMapUpload"), @"Preparing map");

    [Description(@"Label when map is being uploaded")]
    public static LocalisableString UploadingMapProgress { get; } = new TranslatableString(getKey(@"UploadingMapProgress"), @"Uploading...");

    [Description(@"Message Error when map has invalid content")]
    public static LocalisableString UploadErrorContent { get; } = new TranslatableString(getKey(@"UploadErrorContent"), @"Something went wrong with the beatmap cache, if this persist, you may want to check for corrupted files");

    [Description(@"Message Error when map is locked by the server")]
    public static LocalisableString UploadErrorLocked { get; } = new TranslatableString(getKey(@"UploadErrorLocked"), @"This beatmap is being processed, you can't upload it");

    [Description(@"Message Error when server responded with an unknown error")]
    public static LocalisableString UploadErrorUnknown { get; } = new TranslatableString(getKey(@"UploadErrorUnknown"), @"Something went wrong while uploading the beatmap");

    [Description(@"Message Error when map has been uploaded")]
    public static LocalisableString MapUploadSuccess { get; } = new TranslatableString(getKey(@"MapUploadSuccess"), @"Beatmap uploaded");

    [Description(@"Message Error when map has been installed")]
    public static LocalisableString MapInstalled { get; } = new TranslatableString(getKey(@"MapInstalled"), @"New map successuflly installed");

    /// <summary>
    /// From here to CannotBeDownloaded come the download button's labels and tooltips, as the
    /// attributes describe them. They are plain fixed texts, and which one appears for a map's
    /// state is decided by the code that reads them.
    /// </summary>
    [Description(@"Text on beatmap download button")]
    public static LocalisableString DownloadMap { get; } = new TranslatableString(getKey(@"DownloadMap"), @"Download map");

    [Description(@"Text on beatmap download button when map is already downloaded")]
    public static LocalisableString InYourLibrary { get; } = new TranslatableString(getKey(@"InYourLibrary"), @"in your library");

    [Description(@"Tooltip on beatmap download button when map is already downloaded")]
    public static LocalisableString ClickToSeeIt { get; } = new TranslatableString(getKey(@"ClickToSeeIt"), @"Click to see it");

    [Description(@"Text on beatmap download button when map is being downloaded")]
    public static LocalisableString Downloading { get; } = new TranslatableString(getKey(@"Downloading"), @"Downloading...");

    [Description(@"Tooltip  on beatmap download button when map is being downloaded")]
    public static LocalisableString CheckNotifCenter { get; } = new TranslatableString(getKey(@"CheckNotifCenter"), @"Check your notification center for more informations");

    [Description(@"Text on beatmap download button when map is being downloaded")]
    public static LocalisableString OutdatedMap { get; } = new TranslatableString(getKey(@"OutdatedMap"), @"Map is out of date");

    [Description(@"Tooltip on beatmap download button when map has a new version available")]
    public static LocalisableString ClickToUpdate { get; } = new TranslatableString(getKey(@"ClickToUpdate"), @"Map needs update, click to update");

    [Description(@"Text on beatmap download button when map is being downloaded")]
    public static LocalisableString UpdateMap { get; } = new TranslatableString(getKey(@"UpdateMap"), @"Update map");

    [Description(@"Tooltip on beatmap download button")]
    public static LocalisableString ClickToDownload { get; } = new TranslatableString(getKey(@"ClickToDownload"), @"Click to download");

    [Description(@"Tooltip on beatmap download button when map can't be downloaded")]
    public static LocalisableString CannotBeDownloaded { get; } = new TranslatableString(getKey(@"CannotBeDownloaded"), @"This map cannot be downloaded");

    [Description(@"Message when map can't be fetched on API")]
    public static LocalisableString CouldNotGetFromAPI { get; } = new TranslatableString(getKey(@"CouldNotGetFromAPI"), @"Could not get map from API");

    //Online - Beatmap Search Menu

    [Description(@"Placeholder on Beatmap Manager searching maps")]
    public static LocalisableString SearchTerms { get; } = new TranslatableString(getKey(@"SearchTerms"), @"Search terms");

    /// <summary>
    /// UpdateTime and SortUpdatedAt below use different keys, so the dropdown text and the sort
    /// label can be translated differently although both refer to update time.
    /// </summary>
    [Description(@"Sort by Update Time Dropdown on Beatmap Manager")]
    public static LocalisableString UpdateTime { get; } = new TranslatableString(getKey(@"UpdateTime"), @"Update time");

    [Description(@"Filter by downloaded maps Dropdown on Beatmap Manager")]
    public static LocalisableString ShowDownloadedMaps { get; } = new TranslatableString(getKey(@"ShowDownloadedMaps"), @"Show downloaded maps");

    /// <summary>
    /// OnlyStaff and OnlyStaffDesc both belong to the unranked-maps toggle's tooltip, as title and
    /// description according to their attributes, and ShowUnrankedMaps is that toggle's label.
    /// </summary>
    [Description(@"Tooltip see unranked maps toggle on Beatmap Manager")]
    public static LocalisableString OnlyStaff { get; } = new TranslatableString(getKey(@"OnlyStaff"), @"Only admins/mods can see unranked maps");

    [Description(@"Tooltip Desc See unranked maps toggle on Beatmap Manager")]
    public static LocalisableString OnlyStaffDesc { get; } = new TranslatableString(getKey(@"OnlyStaffDesc"), @"Consider checking them out to validate their quality");

    [Description(@"Label see unranked maps toggle on Beatmap Manager")]
    public static LocalisableString ShowUnrankedMaps { get; } = new TranslatableString(getKey(@"ShowUnrankedMaps"), @"Show unranked maps");

    /// <summary>
    /// TaskbarButtonTooltip and TaskbarButtonTooltipDesc form the taskbar button's tooltip title
    /// and body.
    /// </summary>
    [Description(@"Main Taskbar Button tooltip for Beatmap Manager")]
    public static LocalisableString TaskbarButtonTooltip { get; } = new TranslatableString(getKey(@"TaskbarButtonTooltip"), @"Beatmap Manager");

    [Description(@"Main Taskbar Button tooltip description for Beatmap Manager")]
    public static LocalisableString TaskbarButtonTooltipDesc { get; } = new TranslatableString(getKey(@"TaskbarButtonTooltipDesc"), @"Download new beatmaps and manage your collection");

    /// <summary>
    /// The five Sort members carry only the visible names of the sort choices; nothing in these
    /// lines ties them to a sort field.
    /// </summary>
    [Description(@"The date and time when the map was last updated (Beatmap Search Menu).")]
    public static LocalisableString SortUpdatedAt { get; } = new TranslatableString(getKey(@"SortUpdatedAt"), @"Updated At");

    [Description(@"The artist of the map (Beatmap Search Menu).")]
    public static LocalisableString SortArtist { get; } = new TranslatableString(getKey(@"SortArtist"), @"Artist");

    [Description(@"The title of the map (Beatmap Search Menu).")]
    public static LocalisableString SortTitle { get; } = new TranslatableString(getKey(@"SortTitle"), @"Title");

    [Description(@"The number of times the map has been favourited (Beatmap Search Menu).")]
    public static LocalisableString SortFavourites { get; } = new TranslatableString(getKey(@"SortFavourites"), @"Favourites");

    [Description(@"The number of times the map has been played (Beatmap Search Menu).")]
    public static LocalisableString SortPlayCount { get; } = new TranslatableString(getKey(@"SortPlayCount"), @"Play Count");

    [Description(@"Load More Beatmaps button when searching beatmaps")]
    public static LocalisableString LoadMore { get; } = new TranslatableString(getKey(@"LoadMore"), @"Load More Beatmaps");

    /// <summary>
    /// These are methods rather than properties: each call builds a new TranslatableString holding
    /// its argument, and after translation the argument replaces {0}, so a translated text must
    /// keep that placeholder for the name to appear. For example, MapParsingError("Intro") falls
    /// back to "Map Intro couldn't be parsed, the map is likely corrupted".
    /// </summary>
    [Description(@"Map parsing error message, {0} is the map name")]
    public static LocalisableString MapParsingError(string getFileName) => new TranslatableString(getKey(@"MapParsingError"), @"Map {0} couldn't be parsed, the map is likely corrupted", getFileName);

    /// <summary>
    /// Example: DownloadingMap("Intro") yields the fallback "Downloading Intro".
    /// </summary>
    [Description(@"Downloading message, {0} is the map name")]
    public static LocalisableString DownloadingMap(string mapName) => new TranslatableString(getKey(@"DownloadingMap"), @"Downloading {0}", mapName);

    [Description(@"Map downloaded message, {0} is the map name")]
    public static LocalisableString MapDownloaded(string mapName) => new TranslatableString(getKey(@"MapDownloaded"), @"Map {0} successfully", mapName);

    [Description(@"Map uploading message, {0} is the map name")]
    public static LocalisableString MapUploadInProgress(string mapName) => new TranslatableString(getKey(@"MapUploadInProgress"), @"Uploading {0} is currently uploading", mapName);

    /// <summary>
    /// The passed text is inserted into {0} as it is; the method does no formatting of its own.
    /// </summary>
    [Description(@"Couldn't fetch message error, {0} is the map name")]
    public static LocalisableString CouldNotFetchDiff(string diffName) => new TranslatableString(getKey(@"CouldNotFetchDiff"), @"Could not fetch {0}", diffName);

    /// <summary>
    /// This shares its fallback text with MapParsingError but uses its own key, so a translation of
    /// one does not carry over to the other.
    /// </summary>
    [Description(@"Map Parsing error message, {0} is the map name")]
    public static LocalisableString CouldNotParseMap(string fileName) => new TranslatableString(getKey(@"CouldNotParseMap"), @"Map {0} couldn't be parsed, the map is likely corrupted", fileName);

    /// <summary>
    /// The screen name is a plain string inserted as given, so it stays in whatever language the
    /// caller passes, even inside a translated sentence.
    /// </summary>
    [Description(@"Message indicating we can't see the map from specific screen, {0} is the screen")]
    public static LocalisableString CantSeeMapFrom(string name) => new TranslatableString(getKey(@"CantSeeMapFrom"), @"You can't see this map from the {0} screen", name);

    /// <summary>
    /// The arguments are positional: {0} takes mapShortCount and {1} takes mapLongCount, so
    /// DescribeMapElements(120, 30) falls back to "120 short notes and 30 long notes". A
    /// translation may move the placeholders but must keep both indices. Zero counts are not
    /// special-cased and give "0 short notes and 0 long notes".
    /// </summary>
    [Description(@"Tooltip map description, indicating X long notes, and X shorts, {0} is the short note count, {1} is the long note count")]
    public static LocalisableString DescribeMapElements(int mapShortCount, int mapLongCount) => new TranslatableString(getKey(@"DescribeMapElements"),
        @"{0} short notes and {1} long notes", mapShortCount, mapLongCount);

    /// <summary>
    /// Joins the class prefix and the item with a colon, so "LoadVideoError" becomes
    /// "NorlaRix.Game.Localisation.Strings.System.MapManagerStrings:LoadVideoError".
    /// </summary>
    private static string getKey(string item)
    {
        // The colon separates the resource part from the entry name: osu.Framework's
        // resource-based store uses the text before it to pick the resource set and the text after
        // it as the entry key.
        return $@"{PREFIX}:{item}";
    }
}
