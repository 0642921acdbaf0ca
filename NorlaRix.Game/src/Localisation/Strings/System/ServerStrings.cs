namespace NorlaRix.Game.Localisation.Strings.System;

/// <summary>
/// Holds the server, user status and update texts, each as a key plus an English default; the key
/// suffix for each entry is its member name, so renaming a member also means renaming its key in
/// every translation.
/// </summary>
public class ServerStrings
{
    /// <summary>
    /// Every key in this class starts with this prefix, so renaming the class or namespace without
    /// updating it leaves existing translation files pointing at keys that no longer match, and the
    /// English defaults are shown instead.
    /// </summary>
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.System.ServerStrings";
	
	/// <summary>
	/// "An unknown error occured on the server"
	/// </summary>
	[global::System.ComponentModel.Description(@"Server Error Message when server has returned unknown error")]
	public static global::osu.Framework.Localisation.LocalisableString ServerUnknownError { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"ServerUnknownError"), @"An unknown error occured on the server");
	
	/// <summary>
	/// "Idling"
	/// </summary>
	[global::System.ComponentModel.Description(@"User Status when user is idling")]
	public static global::osu.Framework.Localisation.LocalisableString StatusIdling { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"StatusIdling"), @"Idling");
	
	/// <summary>
	/// "Selecting a map"
	/// </summary>
	[global::System.ComponentModel.Description(@"User Status when user is selecting a map")]
	public static global::osu.Framework.Localisation.LocalisableString StatusSelecting { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"StatusSelecting"), @"Selecting a map");
	
	/// <summary>
	/// "Playing a map"
	/// </summary>
	[global::System.ComponentModel.Description(@"User Status when user is playing a map")]
	public static global::osu.Framework.Localisation.LocalisableString StatusPlaying { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"StatusPlaying"), @"Playing a map");
	
	/// <summary>
	/// "Looking at the ranking"
	/// </summary>
	[global::System.ComponentModel.Description(@"User Status when user is looking at the ranking")]
	public static global::osu.Framework.Localisation.LocalisableString StatusRanking { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"StatusRanking"), @"Looking at the ranking");
	
	/// <summary>
	/// "Editing a map"
	/// </summary>
	[global::System.ComponentModel.Description(@"User Status when user is editing a map")]
	public static global::osu.Framework.Localisation.LocalisableString StatusEditing { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"StatusEditing"), @"Editing a map");
	
	/// <summary>
	/// "Logging in"
	/// </summary>
	[global::System.ComponentModel.Description(@"User Status when user is in an unknwown menu")]
	public static global::osu.Framework.Localisation.LocalisableString StatusUnknown { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"StatusUnknown"), @"Logging in");
	
	/// <summary>
	/// "The server is unreachable"
	/// </summary>
	[global::System.ComponentModel.Description(@"Serever Error string when server is unreachable")]
	public static global::osu.Framework.Localisation.LocalisableString ServerUnreachable { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"ServerUnreachable"), @"The server is unreachable");
	
	/// <summary>
	/// "client is too old to connect to the server, please update the game"
	/// </summary>
	[global::System.ComponentModel.Description(@"Server Error Message when client is too old to connect to the server")]
	public static global::osu.Framework.Localisation.LocalisableString OutdatedClient { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"OutdatedClient"), @"client is too old to connect to the server, please update the game");
	
	/// <summary>
	/// "Downloading {2} ({3})..."
	/// </summary>
	[global::System.ComponentModel.Description(@"Label on task when downloading a specific file from the server, {0} being the current step, {1} being the total steps, {2} being the file name, {3} being the number of attemps being made for that current object")]
	public static global::osu.Framework.Localisation.LocalisableString Downloading(int current, int total, string file, int retries) => new global::osu.Framework.Localisation.TranslatableString(getKey(@"Downloading"), @"[{0}/{1}] Downloading {2} ({3})...", current, total, file, retries);
	
	/// <summary>
	/// "Could not fetch update"
	/// </summary>
	[global::System.ComponentModel.Description(@"error message when the game couldn't fetch updates")]
	public static global::osu.Framework.Localisation.LocalisableString CouldNotFetchUpdate { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"CouldNotFetchUpdate"), @"Could not fetch update");
	
	/// <summary>
	/// "Download Starting"
	/// </summary>
	[global::System.ComponentModel.Description(@"message when the game is Starting to download files for the update")]
	public static global::osu.Framework.Localisation.LocalisableString DownloadStarting { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"DownloadStarting"), @"Download Starting");
	
	/// <summary>
	/// "NorlaRix has a pending update, Click here to restart it"
	/// </summary>
	[global::System.ComponentModel.Description(@"error message when the game has downloaded files for update and awaits restart")]
	public static global::osu.Framework.Localisation.LocalisableString PendingUpdate { get; } = new global::osu.Framework.Localisation.TranslatableString(getKey(@"PendingUpdate"), @"NorlaRix has a pending update, Click here to restart it");
	
	/// <summary>
	/// Builds keys as prefix, colon, then name; for ServerUnknownError this gives
	/// "NorlaRix.Game.Localisation.Strings.System.ServerStrings:ServerUnknownError". The colon
	/// separator must match the format the translation lookup expects.
	/// </summary>
	private static string getKey(string key) => $"{PREFIX}:{key}";
}
