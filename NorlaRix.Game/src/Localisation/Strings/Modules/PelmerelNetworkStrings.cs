/*
 * Holds the English text of every label, tooltip, alert and badge in the chat, profile, user
 * search, account settings and task bar screens, and pairs each with a lookup key so osu.Framework
 * can swap in a translation. Each get-only property builds its TranslatableString once, when the
 * type is first used, and hands back that same object on every read. Each method builds a new one
 * on every call and passes its arguments as format values for the {0} and {1} holes. All keys come
 * from GetKey with nameof, so a key is the prefix plus the member's own name. The Description
 * attributes carry context for translators and do not change the shown text.
 */
using System.ComponentModel;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.UI.Elements.TaskBar.Modules.PelmerelNetwork.Chat.Emotes;
using NorlaRix.Game.Utils;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Strings are grouped into regions by screen, but regions only order the source. A key depends on
/// the member name alone, so moving a member between regions leaves its translations intact, while
/// renaming it does not.
/// </summary>
public static class PelmerelNetworkStrings
{
    /// <summary>
    /// Shared first half of every key. Because it is a const, it has its value before any static
    /// property initializer runs, even though GetKey is declared at the end of the class. Changing
    /// this text changes every key at once, so every existing translation would stop matching.
    /// </summary>
    private const string PREFIX = "NorlaRix.Game.Localisation.Strings.Modules.PelmerelNetworkStrings";

    #region Chat

    /// <summary>
    /// Description comes from System.ComponentModel and is metadata only. The second constructor
    /// argument is the fallback text that is shown when no translation is found for the key.
    /// </summary>
    [Description("Small label on the top of the chat screen to load more messages")]
    public static LocalisableString LoadMoreMessage { get; } = new TranslatableString(GetKey(nameof(LoadMoreMessage)), "Load more messages");

    /// <summary>
    /// Fallback text and key are fixed. Only the Description wording may change without affecting
    /// what players see or which translation is matched.
    /// </summary>
    [Description("Contextual menu item to close a DM")]
    public static LocalisableString CloseDm { get; } = new TranslatableString(GetKey(nameof(CloseDm)), "Close DM");

    /// <summary>
    /// Shown in place of the message list while no channel is selected. It is created once and is
    /// the same instance on every read.
    /// </summary>
    [Description("Placeholder when no channel is selected in chat screen")]
    public static LocalisableString ClickOnChannel { get; } = new TranslatableString(GetKey(nameof(ClickOnChannel)), "Click on a channel to start chatting");

    [Description("Placeholder on the message textbox")]
    public static LocalisableString SendMessage { get; } = new TranslatableString(GetKey(nameof(SendMessage)), "Send a message");

    /// <summary>
    /// Kept short because it sits beside the message textbox described by SendMessage. Translators
    /// should keep it short as well.
    /// </summary>
    [Description("Short button after the textbox to send a message")]
    public static LocalisableString Send { get; } = new TranslatableString(GetKey(nameof(Send)), "Send");

    #endregion

    #region ImageModal

    /// <summary>
    /// Tooltip on an image in a message. OpenInBrowser below belongs to the same image modal.
    /// </summary>
    [Description("Tooltip to show full image present in a message")]
    public static LocalisableString ShowFullImage { get; } = new TranslatableString(GetKey(nameof(ShowFullImage)), "Show image");

    [Description("Open Browser Button in an image modal")]
    public static LocalisableString OpenInBrowser { get; } = new TranslatableString(GetKey(nameof(OpenInBrowser)), "Open in browser");

    #endregion

    #region StatusBadge
    /// <summary>
    /// The five status properties from here to StatusOffline share one badge. Each status maps to
    /// its own key, so every status word is translated separately.
    /// </summary>
    [Description("The online status of a user, present in badges")]
    public static LocalisableString StatusOnline { get; } = new TranslatableString(GetKey(nameof(StatusOnline)), "Online");

    [Description("The occupied status of a user, present in badges")]
    public static LocalisableString StatusOccupied { get; } = new TranslatableString(GetKey(nameof(StatusOccupied)), "Occupied");

    [Description("The invisible status of a user, present in badges")]
    public static LocalisableString StatusInvisible { get; } = new TranslatableString(GetKey(nameof(StatusInvisible)), "Invisible");

    [Description("The away status of a user, present in badges")]
    public static LocalisableString StatusAway { get; } = new TranslatableString(GetKey(nameof(StatusAway)), "Away");

    [Description("The offline status of a user, present in badges")]
    public static LocalisableString StatusOffline { get; } = new TranslatableString(GetKey(nameof(StatusOffline)), "Offline");

    #endregion

    #region UserProfile

    /// <summary>
    /// Plain menu label with no argument. MoreActionFor below is the titled version that names the
    /// user.
    /// </summary>
    [Description("Contextual menu to show more actions on a user")]
    public static LocalisableString MoreAction { get; } = new TranslatableString(GetKey(nameof(MoreAction)), "More Actions");

    /// <summary>
    /// A method rather than a property because the text needs the username. Each call returns a new
    /// TranslatableString whose {0} is filled from the argument. For example,
    /// MoreActionFor("player1") gives "More actions for player1" when no translation exists.
    /// </summary>
    [Description("Context Item in the user profile, title to give more actions to the user, {0} being the username")]
    public static LocalisableString MoreActionFor(string username) =>
        new TranslatableString(GetKey(nameof(MoreActionFor)), "More actions for {0}", username);

    /// <summary>
    /// The username goes in as a format argument and is not joined into the text. Translators can
    /// therefore move {0} to wherever their grammar needs it, and the key stays the same for every
    /// user.
    /// </summary>
    [Description("Context Item in the user profile, Button to block a user, {0} being the username")]
    public static LocalisableString Block(string username) => new TranslatableString(GetKey(nameof(Block)), "Block {0}", username);

    /// <summary>
    /// Key is "…PelmerelNetworkStrings:NoScores" whatever username is passed. With "player1" the
    /// fallback text reads "player1 has no scores".
    /// </summary>
    [Description("label in the user profile, label to indicate the user has no score, {0} being the username")]
    public static LocalisableString NoScores(string username) => new TranslatableString(GetKey(nameof(NoScores)), "{0} has no scores", username);

    /// <summary>
    /// YouBlocked, UnBlock and the follow strings that come after it each take the other user's
    /// name as {0}. They follow the same one-argument pattern, so each yields a fresh instance per
    /// call.
    /// </summary>
    [Description("tooltip in the user profile, to indicate the user has been blocked by the user, {0} being the username")]
    public static LocalisableString YouBlocked(string username) => new TranslatableString(GetKey(nameof(YouBlocked)), "You blocked {0}", username);

    [Description("Context Item in the user profile, button to unblock an user, {0} being the username")]
    public static LocalisableString UnBlock(string username) => new TranslatableString(GetKey(nameof(UnBlock)), "Click to unblock {0}", username);

    [Description("Context Item in the user profile, button to follow an user, {0} being the username")]
    public static LocalisableString FollowUser(string username) =>
        new TranslatableString(GetKey(nameof(FollowUser)), "Click to follow {0}", username);

    /// <summary>
    /// The parameter is named user, not username, but it is still a plain string placed into {0}.
    /// For example, FollowingUser("player1") gives "You are following player1".
    /// </summary>
    [Description("Tooltip in the user profile, to inform the user that he is following an user, {0} being the username")]
    public static LocalisableString FollowingUser(string user) => new TranslatableString(GetKey(nameof(FollowingUser)), "You are following {0}", user);

    [Description("Context Item in the user profile, button to unfollow an user, {0} being the username")]
    public static LocalisableString UnfollowUser(string username) =>
        new TranslatableString(GetKey(nameof(UnfollowUser)), "Click to unfollow {0}", username);

    /// <summary>
    /// Direction is reversed from FollowingUser. Here {0} is the user who follows the player, not
    /// the user the player follows.
    /// </summary>
    [Description("Tooltip in the user profile, to inform the user that he is being followed by an user, {0} being the username")]
    public static LocalisableString FollowingYou(string username) =>
        new TranslatableString(GetKey(nameof(FollowingYou)), "{0} is following you", username);

    [Description("Tooltip in the user profile, to inform the user that he and an user is friends, {0} being the username")]
    public static LocalisableString FriendsWith(string username) => new TranslatableString(GetKey(nameof(FriendsWith)), "You are friends with {0}", username);

    /// <summary>
    /// The reason string is inserted as given. Whatever text the caller passes appears after the
    /// colon untranslated. Only the surrounding sentence is looked up by key.
    /// </summary>
    [Description("Notification when the server refuses a request, {0} being the reason")]
    public static LocalisableString ServerRefused(string reason) =>
        new TranslatableString(GetKey(nameof(ServerRefused)), "Server refused your request: {0}", reason);

    /// <summary>
    /// Restrict, Ban and Restore take a User and read user.Name themselves, unlike the methods
    /// above that take a string. A null user therefore throws a NullReferenceException at this
    /// call, before any TranslatableString is built.
    /// </summary>
    [Description("Button to restrict a specific user, {0} being the user to restrict")]
    public static LocalisableString Restrict(User user) => new TranslatableString(GetKey(nameof(Restrict)), "Restrict {0}", user.Name);

    [Description("Button to ban a specific user, {0} being the user to restrict")]
    public static LocalisableString Ban(User user) => new TranslatableString(GetKey(nameof(Ban)), "Ban {0}", user.Name);

    [Description("Button to restore (undo banned or restricted status) a specific user, {0} being the user to restrict")]
    public static LocalisableString Restore(User user) => new TranslatableString(GetKey(nameof(Restore)), "Restore {0}", user.Name);

    /// <summary>
    /// Takes the username as {0}. With "player1" the fallback text reads "We couldn't fetch your
    /// relationship with player1."
    /// </summary>
    [Description("Error message when NorlaRix couldn't fetch the user friendship with another user")]
    public static LocalisableString CouldNotFetchFriendship(string username) =>
        new TranslatableString(GetKey(nameof(CouldNotFetchFriendship)), "We couldn't fetch your relationship with {0}.", username);

    /// <summary>
    /// Takes the relative time as a LocalisableString rather than a string. The value is passed
    /// through as the {0} argument, so "Played {0}" wraps it, for example giving "Played 3 hours
    /// ago".
    /// </summary>
    [Description("Message before a relative timestamp, that is being shown inside profiles, played 3 hours ago as an exemple")]
    public static LocalisableString Played(LocalisableString relativeTimeStamp) =>
        new TranslatableString(GetKey(nameof(Played)), "Played {0}", relativeTimeStamp);

    /// <summary>
    /// The caller formats the number and passes it as text. There is no space before "pts", so
    /// Points("1200") gives "1200pts". Translations control spacing and unit placement through {0}.
    /// </summary>
    [Description("number of points present on a score, {0} being the number of points")]
    public static LocalisableString Points(string points) => new TranslatableString(GetKey(nameof(Points)), "{0}pts", points);

    /// <summary>
    /// UserNotFound and ErrorLoadingScores are fixed placeholders for the profile screen. They take
    /// no argument and are built once.
    /// </summary>
    [Description("Placeholder in the user profile when the user is not found")]
    public static LocalisableString UserNotFound { get; } = new TranslatableString(GetKey(nameof(UserNotFound)), "User not found");

    [Description("Placeholder in the user profile when the score couldn't be loaded")]
    public static LocalisableString ErrorLoadingScores { get; } = new TranslatableString(GetKey(nameof(ErrorLoadingScores)), "Failed To Load Scores");

    /// <summary>
    /// UserBot through UserBlocked are single-word role and state badges. Each has its own key, so
    /// a translation can differ per role.
    /// </summary>
    [Description("Badge visible in profiles, to show that the user is a bot user")]
    public static LocalisableString UserBot { get; } = new TranslatableString(GetKey(nameof(UserBot)), "Bot");

    [Description("Badge visible in profiles, to show that the user is an admin")]
    public static LocalisableString UserAdmin { get; } = new TranslatableString(GetKey(nameof(UserAdmin)), "Admin");

    [Description("Badge visible in profiles, to show that the user is a moderator")]
    public static LocalisableString UserMod { get; } = new TranslatableString(GetKey(nameof(UserMod)), "Mod");

    [Description("Badge visible in profiles, to show that the user is banned")]
    public static LocalisableString UserBanned { get; } = new TranslatableString(GetKey(nameof(UserBanned)), "Banned");

    [Description("Badge visible in profiles, to show that the user is a normal user")]
    public static LocalisableString UserNormal { get; } = new TranslatableString(GetKey(nameof(UserNormal)), "Player");

    [Description("Badge visible in profiles, to show that the user is restricted")]
    public static LocalisableString UserRestricted { get; } = new TranslatableString(GetKey(nameof(UserRestricted)), "Restricted");

    [Description("Badge visible in profiles, to show that the user is blocked")]
    public static LocalisableString UserBlocked { get; } = new TranslatableString(GetKey(nameof(UserBlocked)), "Blocked");

    /// <summary>
    /// Tooltip on a score entry in the profile score tab. BestScores, RecentScores and HitChart
    /// below belong to the same profile area.
    /// </summary>
    [Description("Tooltip present in profiles to invite the user to see the map on a score tab")]
    public static LocalisableString ClickToSeeMap { get; } = new TranslatableString(GetKey(nameof(ClickToSeeMap)), "Click to see map");

    [Description("User profile header for the user's Best Scores")]
    public static LocalisableString BestScores { get; } = new TranslatableString(GetKey(nameof(BestScores)), "Best scores");

    [Description("User profile header for the user's Recent Scores")]
    public static LocalisableString RecentScores { get; } = new TranslatableString(GetKey(nameof(RecentScores)), "Recent scores");

    [Description("Text present in a user's profile score tab, to present the Hit Chart")]
    public static LocalisableString HitChart { get; } = new TranslatableString(GetKey(nameof(HitChart)), "Hit chart");

    /// <summary>
    /// Shown while relationship data loads. Follow, Following, Followed and Friends below are the
    /// short labels that can appear once it has loaded.
    /// </summary>
    [Description("Tooltip when a user relationshhips is being loaded")]
    public static LocalisableString PleaseWait { get; } = new TranslatableString(GetKey(nameof(PleaseWait)), "Please Wait, Loading in progress");

    [Description("Text in the profile to invite the user to follow the user")]
    public static LocalisableString Follow { get; } = new TranslatableString(GetKey(nameof(Follow)), "Follow");

    [Description("Text in the profile indicating he is already following the user")]
    public static LocalisableString Following { get; } = new TranslatableString(GetKey(nameof(Following)), "Following");

    [Description("Text in the profile to indicate the user is followed by the player")]
    public static LocalisableString Followed { get; } = new TranslatableString(GetKey(nameof(Followed)), "Followed");

    [Description("Text in the profile to indicate the user and the player are friends")]
    public static LocalisableString Friends { get; } = new TranslatableString(GetKey(nameof(Friends)), "Friends");

    #endregion

    #region UserSearchScreen

    /// <summary>
    /// Takes an int rather than a string, and the number is formatted into {0} when the string is
    /// resolved. For example, OnlineFriendsCount(3) gives "3 Friends online".
    /// </summary>
    [Description("number of friends onlines, {0} being the number of users")]
    public static LocalisableString OnlineFriendsCount(int onlineUsersCount) =>
        new TranslatableString(GetKey(nameof(OnlineFriendsCount)), "{0} Friends online", onlineUsersCount);

    /// <summary>
    /// Placeholder in the search textbox. LastActiveFilter, OnlineOnly and FriendsOnly below are
    /// entries in the search dropdown.
    /// </summary>
    [Description("Placeholder into the user search textbox in user search menu")]
    public static LocalisableString SearchAnUser { get; } = new TranslatableString(GetKey(nameof(SearchAnUser)), "Search a user");

    [Description("Dropdown to order the user search results by last active")]
    public static LocalisableString LastActiveFilter { get; } = new TranslatableString(GetKey(nameof(LastActiveFilter)), "Last Active");

    [Description("Dropdown to filter the user search results by online status")]
    public static LocalisableString OnlineOnly { get; } = new TranslatableString(GetKey(nameof(OnlineOnly)), "Online only");

    [Description("Dropdown to filter the user search results by friends")]
    public static LocalisableString FriendsOnly { get; } = new TranslatableString(GetKey(nameof(FriendsOnly)), "Friends only");
    #endregion

    #region Settings/ProfileScreen


    /// <summary>
    /// ChangeAvatar and ChangeBanner are tooltip titles. TakesEffectImmediatly is a subtitle shared
    /// by both, so it is translated once and used in both tooltips.
    /// </summary>
    [Description("Tooltip over the user's avatar in the settings to invite him to change avatar")]
    public static LocalisableString ChangeAvatar { get; } = new TranslatableString(GetKey(nameof(ChangeAvatar)), "Change avatar");

    [Description("Tooltip Subtitle to indicate in Avatar and Banners that the canges is immediate")]
    public static LocalisableString TakesEffectImmediatly { get; } = new TranslatableString(GetKey(nameof(TakesEffectImmediatly)), "Takes effect immediatly");

    /// <summary>
    /// General alert text for a state the settings screen does not expect. Unlike ServerRefused, it
    /// carries no detail about the cause.
    /// </summary>
    [Description("Alert that notify the user's that he mostly done something unexpected by the game")]
    public static LocalisableString NotSupposedError { get; } = new TranslatableString(GetKey(nameof(NotSupposedError)), "This shouldn't happen, please report this error");

    /// <summary>
    /// FileTooBig and NotAnImage further down are alternative failure alerts for an avatar or
    /// banner upload. AvatarChanged and BannerChanged are the success alerts.
    /// </summary>
    [Description("Alert that notify the user's that he selected a file too big to be uploaded")]
    public static LocalisableString FileTooBig { get; } = new TranslatableString(GetKey(nameof(FileTooBig)), "File too big");

    [Description("Alert that notify the user's that he sucessfully changed his avatar")]
    public static LocalisableString AvatarChanged { get; } = new TranslatableString(GetKey(nameof(AvatarChanged)), "Avatar changed");

    [Description("Tooltip over the user's banner in the settings to invite him to change banner")]
    public static LocalisableString ChangeBanner { get; } = new TranslatableString(GetKey(nameof(ChangeBanner)), "Change banner");

    [Description("Alert that notify the user's that he sucessfully changed his banner")]
    public static LocalisableString BannerChanged { get; } = new TranslatableString(GetKey(nameof(BannerChanged)), "Banner changed");

    [Description("Information Header in the user settings")]
    public static LocalisableString Information { get; } = new TranslatableString(GetKey(nameof(Information)), "Information");

    [Description("Email field in the user settings")]
    public static LocalisableString Email { get; } = new TranslatableString(GetKey(nameof(Email)), "Email");

    /// <summary>
    /// VerifyPassword and ChangePassword share the same Description text. They are still separate
    /// entries, because each key is built from its own member name.
    /// </summary>
    [Description("password Header in the user settings")]
    public static LocalisableString VerifyPassword { get; } = new TranslatableString(GetKey(nameof(VerifyPassword)), "Verify password");

    [Description("password Header in the user settings")]
    public static LocalisableString ChangePassword { get; } = new TranslatableString(GetKey(nameof(ChangePassword)), "Change password");

    /// <summary>
    /// Placeholder for the current password field. NewPassword and ConfirmPassword below are the
    /// placeholders for the other two password fields.
    /// </summary>
    [Description("Placeholder for the current password input inside user settings")]
    public static LocalisableString PasswordDesc { get; } = new TranslatableString(GetKey(nameof(PasswordDesc)), "Input the password you currently use to log in");

    [Description("Placeholder for the new password input inside user settings")]
    public static LocalisableString NewPassword { get; } = new TranslatableString(GetKey(nameof(NewPassword)), "New password");

    [Description("Tooltip First row to indicate to the user password requirements")]
    public static LocalisableString PasswordRequirements { get; } = new TranslatableString(GetKey(nameof(PasswordRequirements)), "Password requirements");

    /// <summary>
    /// Only the words "Min length" are localised here. This string carries no number.
    /// </summary>
    [Description("Tooltip Second row to indicate to the user password min length")]
    public static LocalisableString PasswordLength { get; } = new TranslatableString(GetKey(nameof(PasswordLength)), "Min length");

    [Description("Placeholder to confirm password input inside user settings")]
    public static LocalisableString ConfirmPassword { get; } = new TranslatableString(GetKey(nameof(ConfirmPassword)), "Confirm password");

    /// <summary>
    /// The three password alerts here match three separate outcomes: wrong current password, new
    /// and confirm entries that differ, and a new password outside the requirements.
    /// </summary>
    [Description("Alert that notify the user inputed wrong current password")]
    public static LocalisableString WrongCurrentPassword { get; } = new TranslatableString(GetKey(nameof(WrongCurrentPassword)), "Invalid Current Password");

    [Description("Alert that notify the user confirm and new password do not match")]
    public static LocalisableString PasswordDoNotMatch { get; } = new TranslatableString(GetKey(nameof(PasswordDoNotMatch)), "Passwords do not match");

    [Description("Alert that notify the user that the input password does not fit security criterias")]
    public static LocalisableString PasswordDoesNotFitRequirements { get; } = new TranslatableString(GetKey(nameof(PasswordDoesNotFitRequirements)), "Passwords do not fit security requirements");
    #endregion

    #region DeltaMessages
    /// <summary>
    /// The minimum of 3 is literal in the fallback text, not a format argument. Every translation
    /// therefore has to carry the number itself as well.
    /// </summary>
    [Description("Alert that notify the user that he sucessfully changed his password")]
    public static LocalisableString UsernameTooShort { get; } = new TranslatableString(GetKey(nameof(UsernameTooShort)), "Username must be at least 3 characters long");

    [Description("Alert that notify the user that the mail is not valid")]
    public static LocalisableString InvalidMail { get; } = new TranslatableString(GetKey(nameof(InvalidMail)), "Invalid email");

    /// <summary>
    /// Text tells the player the comparison ignores letter case. A translation should keep that
    /// detail.
    /// </summary>
    [Description("Alert that notify the user that the username is already taken")]
    public static LocalisableString UsernameTaken { get; } = new TranslatableString(GetKey(nameof(UsernameTaken)), "Username already taken (Case insensitive)");

    [Description("Alert that notify the user that the mail is already taken")]
    public static LocalisableString MailTaken { get; } = new TranslatableString(GetKey(nameof(MailTaken)), "Email already taken");

    /// <summary>
    /// Tells the player their credentials have expired and that they should log in again.
    /// </summary>
    [Description("Alert that notify the user that the user login has expired")]
    public static LocalisableString LoginExpired { get; } = new TranslatableString(GetKey(nameof(LoginExpired)), "You credentials are expired, please relog");

    /// <summary>
    /// Text states the once-a-month limit in words. WarnSettingChange later in the file states the
    /// same limit before saving, so the two texts should stay in agreement.
    /// </summary>
    [Description("Alert that notify the user that the user has changed to many times his username")]
    public static LocalisableString UsernameTimeout { get; } = new TranslatableString(GetKey(nameof(UsernameTimeout)), "You are limited to change username or mail only once a month, please wait later");
    #endregion

    #region TaskBar
    /// <summary>
    /// Sits in the TaskBar region although it labels a password input. Its key still depends only
    /// on its name.
    /// </summary>
    [Description("Placeholder to invite the user to hover the username textbox to see it")]
    public static LocalisableString CurrentPassword { get; } = new TranslatableString(GetKey(nameof(CurrentPassword)), "Current password");

    /// <summary>
    /// UserSettings, UserSearch, Leaderboard and Chat each pair with a …Desc string below. The
    /// first is the tooltip title and the second is its description line.
    /// </summary>
    [Description("Tooltip User Settings button in the Callavo Network")]
    public static LocalisableString UserSettings { get; } = new TranslatableString(GetKey(nameof(UserSettings)), "User settings");

    [Description("Tooltip Description User Settings button in the Callavo Network")]
    public static LocalisableString UserSettingsDesc { get; } = new TranslatableString(GetKey(nameof(UserSettingsDesc)), "Change your account settings");

    [Description("Tooltip User Search button in the Callavo Network")]
    public static LocalisableString UserSearch { get; } = new TranslatableString(GetKey(nameof(UserSearch)), "User search");

    [Description("Tooltip Description User Search button in the Callavo Network")]
    public static LocalisableString UserSearchDesc { get; } = new TranslatableString(GetKey(nameof(UserSearchDesc)), "Search users");

    [Description("Tooltip Leaderboard button in the Callavo Network")]
    public static LocalisableString Leaderboard { get; } = new TranslatableString(GetKey(nameof(Leaderboard)), "Leaderboard");

    [Description("Tooltip Description Leaderboard button in the Callavo Network")]
    public static LocalisableString LeaderboardDesc { get; } = new TranslatableString(GetKey(nameof(LeaderboardDesc)), "See the best players");

    [Description("Tooltip Chat button in the Callavo Network")]
    public static LocalisableString Chat { get; } = new TranslatableString(GetKey(nameof(Chat)), "Chat");

    [Description("Tooltip Description Chat button in the Callavo Network")]
    public static LocalisableString ChatDesc { get; } = new TranslatableString(GetKey(nameof(ChatDesc)), "Chat with people around the world");

    /// <summary>
    /// Status text shown in game profiles while the player is in these screens. It is separate from
    /// the five status badges near the top of the file.
    /// </summary>
    [Description("User Status displayed in game profiles")]
    public static LocalisableString StatusNetwork { get; } = new TranslatableString(GetKey(nameof(StatusNetwork)), "Exploring network");
    #endregion

    /// <summary>
    /// Description for the main button that opens these screens. The per-button descriptions are in
    /// the TaskBar region above.
    /// </summary>
    [Description("Description of the main Callavo Network Button")]
    public static LocalisableString TooltipDesc { get; } = new TranslatableString(GetKey(nameof(TooltipDesc)), "Meet and chat with people from all around the world");

    [Description("Status Word in the chat dropdown")]
    public static LocalisableString Status { get; } = new TranslatableString(GetKey(nameof(Status)), "Status");

    /// <summary>
    /// Tooltip shown when hovering an emote in the emote picker. It tells the player that a right
    /// click picks a colour.
    /// </summary>
    [Description("tooltip on hovering emote in emote picker")]
    public static LocalisableString RightClickToPickColor { get; } = new TranslatableString(GetKey(nameof(RightClickToPickColor)), "Right click to pick color");

    /// <summary>
    /// Unlike Ban, this fills {0} from user.SafeName() instead of user.Name. The "/note" command
    /// word must stay untranslated so the shown command keeps working. Only the bracketed reason
    /// placeholder is meant to be translated.
    /// </summary>
    [Description("Warning label when intending to ban a specific user, {0} being the user name formatted for command, NOTE: the command '/note {0}' is litteral and should not be translated as it's an command, only the content of [] of the command should be commented, [] is just to indicate that this is a custom parameter and can be translated to the specific local brackets")]
    public static LocalisableString BanWarning(User user) => new TranslatableString(GetKey(nameof(BanWarning)), "Warning, banning this user prevents him to connect to the server AT ALL, and must be used only on extreme circumstances. Please annotate your action with /note {0} [The actual reason]", user.SafeName());

    /// <summary>
    /// Stickers and Emotes are plural titles. Sticker and Emote below are singular type names, so a
    /// language with different plural forms can translate each one separately.
    /// </summary>
    [Description("Sticker title")]
    public static LocalisableString Stickers { get; } = new TranslatableString(GetKey(nameof(Stickers)), "Stickers");
    [Description("Sticker type name")]
    public static LocalisableString Sticker { get; } = new TranslatableString(GetKey(nameof(Sticker)), "Sticker");
    [Description("Sticker title")]
    public static LocalisableString Emotes { get; } = new TranslatableString(GetKey(nameof(Emotes)), "Emotes");
    [Description("Emote type name")]
    public static LocalisableString Emote { get; } = new TranslatableString(GetKey(nameof(Emote)), "Emote");

    /// <summary>
    /// Uses two format holes: {0} for the pack's DisplayName and {1} for its Artist. The "\n"
    /// splits the tooltip into two lines. For example, a pack "Cats" by "artistA" gives the line
    /// Available in the "Cats" pack, then "by artistA" below it.
    /// </summary>
    public static LocalisableString EmoteTooltipDesc(IEmotableSource emotableSource) =>
        new TranslatableString(GetKey(nameof(EmoteTooltipDesc)), "Available in the \"{0}\" pack\nby {1}", emotableSource.DisplayName, emotableSource.Artist);

    /// <summary>
    /// Opening line shown at the top of a channel's history. {0} receives the channel name passed
    /// by the caller.
    /// </summary>
    public static LocalisableString ChannelBeginning(string s) => new TranslatableString(GetKey(nameof(ChannelBeginning)), "This is the beginning of the discussion in {0}", s);
    /// <summary>
    /// Same pattern as ChannelBeginning, but for a direct message. {0} is the other participant's
    /// name.
    /// </summary>
    public static LocalisableString DMBeginning(string s) => new TranslatableString(GetKey(nameof(DMBeginning)), "This is the beginning of your discussion with {0}", s);

    /// <summary>
    /// The text says the player can still keep the password, so this string is worded as advice
    /// rather than a refusal.
    /// </summary>
    [Description("Alert that notifies the user that the entered password has been found in a data breach.")]
    public static LocalisableString PasswordPwnedAlert { get; } = new TranslatableString(GetKey(nameof(PasswordPwnedAlert)), "This password has appeared in previous data breaches. While you can still use it, we strongly recommend choosing a more secure password to protect your account.");

    /// <summary>
    /// SendDM and SeeProfile are entries in the right-click menu on a user. UserOffline and
    /// UserOfflineDesc are the tooltip shown on SendDM when that user is offline.
    /// </summary>
    [Description("Button to send a direct message when right clicking a user")]
    public static LocalisableString SendDM { get; } = new TranslatableString(GetKey(nameof(SendDM)), "Send Direct Message");

    [Description("Button to see the user's profile message when right clicking a user")]
    public static LocalisableString SeeProfile { get; } = new TranslatableString(GetKey(nameof(SeeProfile)), "See Profile");

    [Description("tooltip text on the 'SendDM' button when right clicking a user")]
    public static LocalisableString UserOffline { get; } = new TranslatableString(GetKey(nameof(UserOffline)), "User is offline");

    [Description("tooltip desc on the 'SendDM' button when right clicking a user")]
    public static LocalisableString UserOfflineDesc { get; } = new TranslatableString(GetKey(nameof(UserOfflineDesc)), "You can still send them a message, but they won't be notified");

    /// <summary>
    /// Success text after account settings are saved. WarnSettingChange below is shown before
    /// saving.
    /// </summary>
    [Description("Confirmation message when the user successfully changed his settings")]
    public static LocalisableString SettingsSaved { get; } = new TranslatableString(GetKey(nameof(SettingsSaved)), "Your account settings has successfully been saved!");

    [Description("Warning when saving settings")]
    public static LocalisableString WarnSettingChange { get; } = new TranslatableString(GetKey(nameof(WarnSettingChange)), "You can only change your Email AND/OR Username once per month. Please be REALLY sure that you have correct input");

    [Description("Error notification when trying to change a banner/avatar but with not an image")]
    public static LocalisableString NotAnImage { get; } = new TranslatableString(GetKey(nameof(NotAnImage)), "This file is not an image");

    /// <summary>
    /// Label on the login screen window.
    /// </summary>
    [Description("Label on login screen window")]
    public static LocalisableString SharePresence { get; } = new TranslatableString(GetKey(nameof(SharePresence)), "Share Activity");

    /// <summary>
    /// Builds a lookup key as the prefix, a colon, then the member name, for example
    /// "NorlaRix.Game.Localisation.Strings.Modules.PelmerelNetworkStrings:Send". Because callers pass
    /// nameof, renaming a member also changes its key, and existing translations for it stop
    /// matching.
    /// </summary>
    private static string GetKey(string item) => $"{PREFIX}:{item}";
}
