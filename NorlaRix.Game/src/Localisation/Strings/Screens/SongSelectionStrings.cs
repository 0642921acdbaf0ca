using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Screens;

/// <summary>
/// Holds the texts for song, difficulty, playlist and folder selection, including counted tooltips
/// whose numbers are inserted at {0} and {1}.
/// </summary>
public static class SongSelectionStrings
{
    /// <summary>
    /// Derived with nameof, so the keys follow any rename of this class or its namespace, and
    /// translation resources must be renamed to match.
    /// </summary>
    private const string PREFIX = @$"{nameof(NorlaRix)}.{nameof(Game)}.{nameof(Localisation)}.{nameof(Strings)}.{nameof(Screens)}.{nameof(SongSelectionStrings)}";

    /// <summary>
    /// "Need Login To see score Message on Song Selection Screen"
    /// </summary>
    [Description(@"Need Login To see score Message on Song Selection Screen")]
    public static LocalisableString NeedLoginToSeeScores => new TranslatableString(getKey(@"NeedLoginToSeeScores"), @"Please log in to see online scores");

    /// <summary>
    /// "Search Placeholder on Song Selection Screen"
    /// </summary>
    [Description(@"Search Placeholder on Song Selection Screen")]
    public static LocalisableString Search => new TranslatableString(getKey(@"Search"), @"Type in keywords");

    /// <summary>
    /// "Local Scores Button on Song Selection Screen"
    /// </summary>
    [Description(@"Local Scores Button on Song Selection Screen")]
    public static LocalisableString LocalScores => new TranslatableString(getKey(@"LocalScores"), @"Local Scores");

    /// <summary>
    /// "Online Scores Button on Song Selection Screen"
    /// </summary>
    [Description(@"Online Scores Button on Song Selection Screen")]
    public static LocalisableString OnlineScores => new TranslatableString(getKey(@"OnlineScores"), @"Online Scores");

    /// <summary>
    /// "No Scores Label on Song Selection Screen"
    /// </summary>
    [Description(@"No Scores Label on Song Selection Screen")]
    public static LocalisableString NoScores => new TranslatableString(getKey(@"NoScores"), @"There is no score registered for this map");

    /// <summary>
    /// "Offline Map Label on Song Selection Screen"
    /// </summary>
    [Description(@"Offline Map Label on Song Selection Screen")]
    public static LocalisableString MapOffline => new TranslatableString(getKey(@"MapOffline"), @"This map is not online");

    /// <summary>
    /// "Update Map Button on Song Selection Screen"
    /// </summary>
    [Description(@"Update Map Button on Song Selection Screen")]
    public static LocalisableString UpdateMap => new TranslatableString(getKey(@"UpdateMap"), @"Update map");

    /// <summary>
    /// "Map Need Update Label on Song Selection Screen"
    /// </summary>
    [Description(@"Map Need Update Label on Song Selection Screen")]
    public static LocalisableString MapNeedUpdate => new TranslatableString(getKey(@"MapNeedUpdate"), @"This map need to be updated");

    /// <summary>
    /// "Select Song Button on Song Selection Screen"
    /// </summary>
    [Description(@"Select Song Button on Song Selection Screen")]
    public static LocalisableString SelectSong => new TranslatableString(getKey(@"SelectSong"), @"Select song");

    /// <summary>
    /// "Select Difficulty Button on Song Selection Screen"
    /// </summary>
    [Description(@"Select Difficulty Button on Song Selection Screen")]
    public static LocalisableString SelectDifficulty => new TranslatableString(getKey(@"SelectDifficulty"), @"Select difficulty");

    /// <summary>
    /// "Couldn't Fetch Scores Message on Song Selection Screen"
    /// </summary>
    [Description(@"Couldn't Fetch Scores Message on Song Selection Screen")]
    public static LocalisableString CouldNotFetchScores => new TranslatableString(getKey(@"CouldNotFetchScores"), @"Could not fetch scores");

    /// <summary>
    /// "Delete Confirm Button on Song Selection Screen"
    /// </summary>
    [Description(@"Delete Confirm Button on Song Selection Screen")]
    public static LocalisableString DeleteConfirm => new TranslatableString(getKey(@"DeleteConfirm"), @"Yes, delete this !");

    /// <summary>
    /// "Delete Cancel Button on Song Selection Screen"
    /// </summary>
    [Description(@"Delete Cancel Button on Song Selection Screen")]
    public static LocalisableString DeleteCancel => new TranslatableString(getKey(@"DeleteCancel"), @"Oops ! Take me back to safety !");

    /// <summary>
    /// "Loading Score Placeholder on Song Selection Screen"
    /// </summary>
    [Description(@"Loading Score Placeholder on Song Selection Screen")]
    public static LocalisableString LoadingScore => new TranslatableString(getKey(@"LoadingScore"), @"Loading score");

    /// <summary>
    /// "new Map Button on Song Selection Screen"
    /// </summary>
    [Description(@"new Map Button on Song Selection Screen")]
    public static LocalisableString CreateNewMap => new TranslatableString(getKey(@"CreateNewMap"), @"Create new map");

    /// <summary>
    /// "new Diff Button on Song Selection Screen"
    /// </summary>
    [Description(@"new Diff Button on Song Selection Screen")]
    public static LocalisableString CreateNewDiff => new TranslatableString(getKey(@"CreateNewDiff"), @"New");

    /// <summary>
    /// "Default playlist name after creation"
    /// </summary>
    [Description(@"Default playlist name after creation")]
    public static LocalisableString NewPlaylist => new TranslatableString(getKey(@"NewPlaylist"), @"New Playlist");

    /// <summary>
    /// "Default folder name after creation"
    /// </summary>
    [Description(@"Default folder name after creation")]
    public static LocalisableString NewFolder => new TranslatableString(getKey(@"NewFolder"), @"New Folder");

    /// <summary>
    /// "Default text on PlaylistExplorer to select a playlist"
    /// </summary>
    [Description(@"Default text on PlaylistExplorer to select a playlist")]
    public static LocalisableString SelectPlaylist => new TranslatableString(getKey(@"SelectPlaylist"), @"Select a playlist");

    /// <summary>
    /// "Tooltip or Context item to create a playlist"
    /// </summary>
    [Description(@"Tooltip or Context item to create a playlist")]
    public static LocalisableString CreatePlaylist => new TranslatableString(getKey(@"CreatePlaylist"), @"Create a playlist");

    /// <summary>
    /// "Tooltip or Context item to create a Folder"
    /// </summary>
    [Description(@"Tooltip or Context item to create a Folder")]
    public static LocalisableString CreateFolder => new TranslatableString(getKey(@"CreateFolder"), @"Create a folder");

    /// <summary>
    /// "Tooltip on a FolderSprite to enumerate how much element it has"
    /// </summary>
    [Description(@"Tooltip on a FolderSprite to enumerate how much element it has")]
    public static LocalisableString FolderEnumerating(int folderCount, int playlistCount) => new TranslatableString(getKey(@"FolderEnumerating"), @"This folder contains {0} folder(s) and {1} playlist(s)", folderCount, playlistCount);

    /// <summary>
    /// "Tooltip Desc on a FolderSprite to enumerate how much unique beatmaps it contains"
    /// </summary>
    [Description(@"Tooltip Desc on a FolderSprite to enumerate how much unique beatmaps it contains")]
    public static LocalisableString GetTotalBeatmapSetsInFolder(int beatmapCounts) => new TranslatableString(getKey(@"FolderTotalSongs"), @"This folder contains in total {0} unique beatmapset(s)", beatmapCounts);

    /// <summary>
    /// "Tooltip on a PlaylistSprite to enumerate how much beatmapets it has"
    /// </summary>
    [Description(@"Tooltip on a PlaylistSprite to enumerate how much beatmapets it has")]
    public static LocalisableString PlaylistEnumerating(int beatmapCount) => new TranslatableString(getKey(@"PlaylistEnumerating"), @"This playlist contains {0} beatmapset(s)", beatmapCount);

    /// <summary>
    /// Uses the same key scheme as the members above, but carries no Description attribute, unlike
    /// its neighbours.
    /// </summary>
    public static LocalisableString RemoveSetFromPlaylist => new TranslatableString(getKey(@"RemoveSetFromPlaylist"), @"Remove set from playlist");

    /// <summary>
    /// Also lacks a Description attribute, so any tooling that reads those attributes gets no
    /// context for this entry.
    /// </summary>
    public static LocalisableString AddSetToPlaylist => new TranslatableString(getKey(@"AddSetToPlaylist"), @"Add set to playlist");

    /// <summary>
    /// Keys take the form "&lt;prefix&gt;:&lt;item&gt;". The item string, not the member name, is
    /// what is looked up, and GetTotalBeatmapSetsInFolder already uses "FolderTotalSongs" rather
    /// than its own name. Item strings must stay unique within this class.
    /// </summary>
    private static string getKey(string item) => $@"{PREFIX}:{item}";
}
