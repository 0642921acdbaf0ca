using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Screens;

/// <summary>
/// Localisation namespaces that are used in some editor components
/// </summary>
public static class EditorStrings
{
    /// <summary>
    /// Every lookup key is this prefix, a colon and the item name, so "OpenMapFolder" becomes
    /// "NorlaRix.Game.Localisation.Strings.Screens.EditorStrings:OpenMapFolder". The prefix spells
    /// out this class's own namespace and name. Changing it changes every key at once, so
    /// translations stored under the old keys stop matching and the English defaults show instead.
    /// Because it is a const, its value is fixed at compile time. The property initializers below
    /// can therefore call GetKey with it whatever order the static members are declared in.
    /// </summary>
    private const string PREFIX = @"NorlaRix.Game.Localisation.Strings.Screens.EditorStrings";

    /// <summary>
    /// "Open Map Folder"
    /// </summary>
    [Description(@"Open Map Folder on topbar Button on Editor Screen")]
    public static LocalisableString OpenMapFolder { get; } = new TranslatableString(GetKey(@"OpenMapFolder"), @"Open Map Folder");

    /// <summary>
    /// "Reload Hit Sounds"
    /// </summary>
    [Description(@"Reload Hitsounds on topbar Button on Editor Screen")]
    public static LocalisableString ReloadHitSounds { get; } = new TranslatableString(GetKey(@"ReloadHitSounds"), @"Reload Hit Sounds");

    /// <summary>
    /// "Export Map"
    /// </summary>
    [Description(@"Export Map on topbar Button on Editor Screen")]
    public static LocalisableString ExportMap { get; } = new TranslatableString(GetKey(@"ExportMap"), @"Export Map");

    /// <summary>
    /// "Submit Map"
    /// </summary>
    [Description(@"Submit Map on topbar Button on Editor Screen")]
    public static LocalisableString SubmitMap { get; } = new TranslatableString(GetKey(@"SubmitMap"), @"Submit Map");

    /// <summary>
    /// "Test this map (f5)"
    /// </summary>
    [Description(@"Test Map Folder on topbar Button on Editor Screen")]
    public static LocalisableString TestMap { get; } = new TranslatableString(GetKey(@"TestMap"), @"Test this map (f5)");

    /// <summary>
    /// "Save this map (Ctrl + S)"
    /// </summary>
    [Description(@"Save Map Folder on topbar Button on Editor Screen")]
    public static LocalisableString SaveMap { get; } = new TranslatableString(GetKey(@"SaveMap"), @"Save this map (Ctrl + S)");

    /// <summary>
    /// "Setup"
    /// </summary>
    [Description(@"Setup Menu on topbar Button on Editor Screen")]
    public static LocalisableString Setup { get; } = new TranslatableString(GetKey(@"Setup"), @"Setup");

    /// <summary>
    /// "Design"
    /// </summary>
    [Description(@"Design Menu Button on Editor Screen")]
    public static LocalisableString Design { get; } = new TranslatableString(GetKey(@"Design"), @"Design");

    /// <summary>
    /// "Timing"
    /// </summary>
    [Description(@"Timing Menu Button on Editor Screen")]
    public static LocalisableString Timing { get; } = new TranslatableString(GetKey(@"Timing"), @"Timing");

    /// <summary>
    /// "Compose"
    /// </summary>
    [Description(@"Compose Menu Button on Editor Screen")]
    public static LocalisableString Compose { get; } = new TranslatableString(GetKey(@"Compose"), @"Compose");

    /// <summary>
    /// "Select"
    /// </summary>
    [Description(@"Select Mode Dropdown on Editor Screen")]
    public static LocalisableString Select { get; } = new TranslatableString(GetKey(@"Select"), @"Select");

    /// <summary>
    /// "Beat Snap : 1/{0}"
    /// </summary>
    [Description(@"Beat Snap on Compose Editor Screen, {0} being the beat divisor")]
    public static LocalisableString BeatSnap(int i) => new TranslatableString(GetKey(@"BeatSnap"), @"Beat Snap : 1/{0}", i);

    /// <summary>
    /// "Timestamp copied to clipboard"
    /// </summary>
    [Description(@"Timestamp Copied message on Editor Screen")]
    public static LocalisableString TimestampCopied { get; } = new TranslatableString(GetKey(@"TimestampCopied"), @"Timestamp copied to clipboard");

    /// <summary>
    /// "Create new &lt;{0}&gt;"
    /// </summary>
    [Description(@"Create Element on Design Editor Screen, {0} being the element type")]
    public static LocalisableString CreateNewElement(string type) => new TranslatableString(GetKey(@"CreateNewElement"), @"Create new <{0}>", type);

    /// <summary>
    /// "Playback Rate"
    /// </summary>
    [Description(@"Playback Rate Label on Editor Screen")]
    public static LocalisableString PlaybackRate { get; } = new TranslatableString(GetKey(@"PlaybackRate"), @"Playback Rate");

    /// <summary>
    /// "Precision : {0}ms"
    /// </summary>
    [Description(@"Metronome Precision Indicator, {0} being the precision in ms")]
    public static LocalisableString Precision(double round) => new TranslatableString(GetKey(@"Precision"), @"Precision : {0}ms", round);

    /// <summary>
    /// "at {0}ms"
    /// </summary>
    [Description(@"Element Timing Label on Timing Editor Screen, {0} being the offset of the element in ms")]
    public static LocalisableString ElementTimingAt(string offset) => new TranslatableString(GetKey(@"ElementTimingAt"), @"at {0}ms", offset);

    /// <summary>
    /// "Test"
    /// </summary>
    [Description(@"Test Button on Editor Screen")]
    public static LocalisableString Test { get; } = new TranslatableString(GetKey(@"Test"), @"Test");

    /// <summary>
    /// "Timeline Zoom"
    /// </summary>
    [Description(@"Timeline Zoom Label on Editor Screen")]
    public static LocalisableString TimelineZoom { get; } = new TranslatableString(GetKey(@"TimelineZoom"), @"Timeline Zoom");

    /// <summary>
    /// "Change Background"
    /// </summary>
    [Description(@"Change Background Button on Setup Editor Screen")]
    public static LocalisableString ChangeBackground { get; } = new TranslatableString(GetKey(@"ChangeBackground"), @"Change Background");

    /// <summary>
    /// "Change Thumbnail"
    /// </summary>
    [Description(@"Change Thumb Button on Setup Editor Screen")]
    public static LocalisableString ChangeThumb { get; } = new TranslatableString(GetKey(@"ChangeThumb"), @"Change Thumbnail");

    /// <summary>
    /// "Add Video"
    /// </summary>
    [Description(@"Change Audio Button on Setup Editor Screen")]
    public static LocalisableString AddVideo { get; } = new TranslatableString(GetKey(@"AddVideo"), @"Add Video");

    /// <summary>
    /// "Speed is the speed of the elements coming from sides to center"
    /// </summary>
    [Description(@"Speed Description Label on Setup Editor Screen")]
    public static LocalisableString SpeedDesc { get; } = new TranslatableString(GetKey(@"SpeedDesc"), @"Speed is the speed of the elements coming from sides to center");

    /// <summary>
    /// "Health is how hard the game punish the player when missing elements"
    /// </summary>
    [Description(@"Health Description Label on Setup Editor Screen")]
    public static LocalisableString HealthDesc { get; } = new TranslatableString(GetKey(@"HealthDesc"), @"Health is how hard the game punish the player when missing elements");

    /// <summary>
    /// "Sensivity is the accuracy needed to hit a note perfectly"
    /// </summary>
    [Description(@"Sensivity Description Label on Setup Editor Screen")]
    public static LocalisableString SensivityDesc { get; } = new TranslatableString(GetKey(@"SensivityDesc"), @"Sensivity is the accuracy needed to hit a note perfectly");

    /// <summary>
    /// "New BPM"
    /// </summary>
    [Description(@"New BPM Button on Timing Editor Screen")]
    public static LocalisableString NewBpm { get; } = new TranslatableString(GetKey(@"NewBpm"), @"New BPM");

    /// <summary>
    /// "New Fever"
    /// </summary>
    [Description(@"New Fever Button on Timing Editor Screen")]
    public static LocalisableString NewFever { get; } = new TranslatableString(GetKey(@"NewFever"), @"New Fever");

    /// <summary>
    /// "New Speed"
    /// </summary>
    [Description(@"New Speed Button on Timing Editor Screen")]
    public static LocalisableString NewSpeed { get; } = new TranslatableString(GetKey(@"NewSpeed"), @"New Speed");

    /// <summary>
    /// "Finish"
    /// </summary>
    [Description(@"Hitsound Finish Dropdown on Compose Editor Screen")]
    public static LocalisableString HitSoundFinish { get; } = new TranslatableString(GetKey(@"HitSoundFinish"), @"Finish");

    /// <summary>
    /// "Clap"
    /// </summary>
    [Description(@"Hitsound Clap Dropdown on Compose Editor Screen")]
    public static LocalisableString HitSoundClap { get; } = new TranslatableString(GetKey(@"HitSoundClap"), @"Clap");

    /// <summary>
    /// "Snare"
    /// </summary>
    [Description(@"Hitsound Snare Dropdown on Compose Editor Screen")]
    public static LocalisableString HitSoundSnare { get; } = new TranslatableString(GetKey(@"HitSoundSnare"), @"Snare");

    /// <summary>
    /// "Normal"
    /// </summary>
    [Description(@"Hitsound Normal Dropdown on Compose Editor Screen")]
    public static LocalisableString HitSoundNormal { get; } = new TranslatableString(GetKey(@"HitSoundNormal"), @"Normal");

    /// <summary>
    /// "Please select/Create an object"
    /// </summary>
    [Description(@"Create Object Label on Design Editor Screen")]
    public static LocalisableString DesignCreateObject { get; } = new TranslatableString(GetKey(@"DesignCreateObject"), @"Please select/Create an object");

    /// <summary>
    /// "Object Inspector"
    /// </summary>
    [Description(@"Object Inspector Header on Design Editor Screen")]
    public static LocalisableString DesignObjectInspector { get; } = new TranslatableString(GetKey(@"DesignObjectInspector"), @"Object Inspector");

    /// <summary>
    /// "Design Scripting Tool"
    /// </summary>
    [Description(@"Design Scripting Tool Button on Design Editor Screen")]
    public static LocalisableString DesignScriptingTool { get; } = new TranslatableString(GetKey(@"DesignScriptingTool"), @"Design Scripting Tool");

    /// <summary>
    /// "You need at least one BPM to compose"
    /// </summary>
    [Description(@"Need One Bpm to Compose Alert on Editor Screen")]
    public static LocalisableString NeedOneBpmToCompose { get; } = new TranslatableString(GetKey(@"NeedOneBpmToCompose"), @"You need at least one BPM to compose");

    /// <summary>
    /// "You have unsaved changes, do you want to exit without saving ?"
    /// </summary>
    [Description(@"Unsaved Changes Alert on Editor Screen")]
    public static LocalisableString UnsavedChanges { get; } = new TranslatableString(GetKey(@"UnsavedChanges"), @"You have unsaved changes, do you want to exit without saving ?");

    /// <summary>
    /// "You have no changes to undo"
    /// </summary>
    [Description(@"No Undo Left Alert on Editor Screen")]
    public static LocalisableString NoUndoLeft { get; } = new TranslatableString(GetKey(@"NoUndoLeft"), @"You have no changes to undo");

    /// <summary>
    /// "You have no changes to redo"
    /// </summary>
    [Description(@"No Undo Left Alert on Editor Screen")]
    public static LocalisableString NoRedoLeft { get; } = new TranslatableString(GetKey(@"NoRedoLeft"), @"You have no changes to redo");

    /// <summary>
    /// "Undo"
    /// </summary>
    [Description(@"Undo Alert on Editor Screen")]
    public static LocalisableString Undo { get; } = new TranslatableString(GetKey(@"Undo"), @"Undo");

    /// <summary>
    /// "Redo"
    /// </summary>
    [Description(@"Redo Alert on Editor Screen")]
    public static LocalisableString Redo { get; } = new TranslatableString(GetKey(@"Redo"), @"Redo");

    /// <summary>
    /// "Hierarchy"
    /// </summary>
    [Description(@"Hierarchy Header on Design Editor Screen")]
    public static LocalisableString Hierarchy { get; } = new TranslatableString(GetKey(@"Hierarchy"), @"Hierarchy");

    /// <summary>
    /// "Object Inspector"
    /// </summary>
    [Description(@"Object Inspector Header on Design Editor Screen")]
    public static LocalisableString ObjectInspector { get; } = new TranslatableString(GetKey(@"ObjectInspector"), @"Object Inspector");

    /// <summary>
    /// "Texture (in sb folder of map)"
    /// </summary>
    [Description(@"Texture Path Label on Object Inspector (Sprite) Design Editor Screen")]
    public static LocalisableString TexturePath { get; } = new TranslatableString(GetKey(@"TexturePath"), @"Texture (in sb folder of map)");

    /// <summary>
    /// "Italics"
    /// </summary>
    [Description(@"Italics Label on Object Inspector (Text) Design Editor Screen")]
    public static LocalisableString Italics { get; } = new TranslatableString(GetKey(@"Italics"), @"Italics");

    /// <summary>
    /// "Width"
    /// </summary>
    [Description(@"Width Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString Width { get; } = new TranslatableString(GetKey(@"Width"), @"Width");

    /// <summary>
    /// "Height"
    /// </summary>
    [Description(@"Height Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString Height { get; } = new TranslatableString(GetKey(@"Height"), @"Height");

    /// <summary>
    /// "Corner Radius"
    /// </summary>
    [Description(@"Corner Radius Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString CornerRadius { get; } = new TranslatableString(GetKey(@"CornerRadius"), @"Corner Radius");

    /// <summary>
    /// "Border Thickness"
    /// </summary>
    [Description(@"Border Thickness Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString BorderThickness { get; } = new TranslatableString(GetKey(@"BorderThickness"), @"Border Thickness");

    /// <summary>
    /// "Shadow Radius"
    /// </summary>
    [Description(@"Shadow Radius Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString ShadowRadius { get; } = new TranslatableString(GetKey(@"ShadowRadius"), @"Shadow Radius");

    /// <summary>
    /// "Alpha"
    /// </summary>
    [Description(@"Alpha Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString Alpha { get; } = new TranslatableString(GetKey(@"Alpha"), @"Alpha");

    /// <summary>
    /// "Rotation"
    /// </summary>
    [Description(@"Rotation Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString Rotation { get; } = new TranslatableString(GetKey(@"Rotation"), @"Rotation");

    /// <summary>
    /// "Depth"
    /// </summary>
    [Description(@"Depth Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString Depth { get; } = new TranslatableString(GetKey(@"Depth"), @"Depth");

    /// <summary>
    /// "Colours"
    /// </summary>
    [Description(@"Colours Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString Colours { get; } = new TranslatableString(GetKey(@"Colours"), @"Colours");

    /// <summary>
    /// "Border Colour"
    /// </summary>
    [Description(@"Border Colour Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString BorderColour { get; } = new TranslatableString(GetKey(@"BorderColour"), @"Border Colour");

    /// <summary>
    /// "Shadow Colour"
    /// </summary>
    [Description(@"Shadow Colour Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString ShadowColour { get; } = new TranslatableString(GetKey(@"ShadowColour"), @"Shadow Colour");

    /// <summary>
    /// "Shadow Additive"
    /// </summary>
    [Description(@"Shadow Additive Label on Object Inspector on Design Editor Screen")]
    public static LocalisableString ShadowAdditive { get; } = new TranslatableString(GetKey(@"ShadowAdditive"), @"Shadow Additive");

    /// <summary>
    /// "Create new Element (K)"
    /// </summary>
    [Description(@"Create Keyframe Contextual button on Design Editor Screen")]
    public static LocalisableString DesignCreateKeyFrame { get; } = new TranslatableString(GetKey(@"DesignCreateKeyFrame"), @"Create new Element (K)");

    /// <summary>
    /// "Keyframe Inspector"
    /// </summary>
    [Description(@"Keyframe Inspector Header on Design Editor Screen")]
    public static LocalisableString DesignKeyframeInspector { get; } = new TranslatableString(GetKey(@"DesignKeyframeInspector"), @"Keyframe Inspector");

    /// <summary>
    /// "Size"
    /// </summary>
    [Description(@"Size Header on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString Size { get; } = new TranslatableString(GetKey(@"Size"), @"Size");

    /// <summary>
    /// "Scale (X)"
    /// </summary>
    [Description(@"Scale X Label on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString ScaleX { get; } = new TranslatableString(GetKey(@"ScaleX"), @"Scale (X)");

    /// <summary>
    /// "Scale (Y)"
    /// </summary>
    [Description(@"Scale Y Label on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString ScaleY { get; } = new TranslatableString(GetKey(@"ScaleY"), @"Scale (Y)");

    /// <summary>
    /// "Position"
    /// </summary>
    [Description(@"Position Label on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString Position { get; } = new TranslatableString(GetKey(@"Position"), @"Position");

    /// <summary>
    /// "Effects"
    /// </summary>
    [Description(@"Effects Label on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString Effects { get; } = new TranslatableString(GetKey(@"Effects"), @"Effects");

    /// <summary>
    /// "Easing"
    /// </summary>
    [Description(@"Easing as in curve easings")]
    public static LocalisableString Easing { get; } = new TranslatableString(GetKey(@"Easing"), @"Easing");

    /// <summary>
    /// "Colour"
    /// </summary>
    [Description(@"Colour Label on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString Colour { get; } = new TranslatableString(GetKey(@"Colour"), @"Colour");

    /// <summary>
    /// "Please select/Create an object"
    /// </summary>
    [Description(@"Create Keyframe Contextual Menu on Keyframe Inspector Design Editor Screen")]
    public static LocalisableString DesignCreateKeyframeText { get; } = new TranslatableString(GetKey(@"DesignCreateKeyframeText"), @"Please select/Create an object");

    /// <summary>
    /// "Offset in milliseconds"
    /// </summary>
    [Description(@"Offset Label Design Editor Screen")]
    public static LocalisableString OffsetDesc { get; } = new TranslatableString(GetKey(@"OffsetDesc"), @"Offset in milliseconds");

    /// <summary>
    /// "Offset must be a decimal number"
    /// </summary>
    [Description(@"Offset Decimal Error Label Design Editor Screen")]
    public static LocalisableString OffsetDecimalError { get; } = new TranslatableString(GetKey(@"OffsetDecimalError"), @"Offset must be a decimal number");

    /// <summary>
    /// "Offset must be a positive number"
    /// </summary>
    [Description(@"Offset Negative Error Label Design Editor Screen")]
    public static LocalisableString OffsetNegativeError { get; } = new TranslatableString(GetKey(@"OffsetNegativeError"), @"Offset must be a positive number");

    /// <summary>
    /// "Beats per minute"
    /// </summary>
    [Description(@"BPM Label Design Editor Screen")]
    public static LocalisableString BpmDesc { get; } = new TranslatableString(GetKey(@"BpmDesc"), @"Beats per minute");

    /// <summary>
    /// "BPM must be a decimal number"
    /// </summary>
    [Description(@"BPM Decimal Error Label Design Editor Screen")]
    public static LocalisableString BpmDecimalError { get; } = new TranslatableString(GetKey(@"BpmDecimalError"), @"BPM must be a decimal number");

    /// <summary>
    /// "BPM must be a positive number"
    /// </summary>
    [Description(@"BPM Negative Error Label Design Editor Screen")]
    public static LocalisableString BpmNegativeError { get; } = new TranslatableString(GetKey(@"BpmNegativeError"), @"BPM must be a positive number");

    /// <summary>
    /// "Set Time Here"
    /// </summary>
    [Description(@"Use Current Time Label Design Editor Screen")]
    public static LocalisableString UseCurrentTime { get; } = new TranslatableString(GetKey(@"UseCurrentTime"), @"Set Time Here");

    /// <summary>
    /// "Remove Event"
    /// </summary>
    [Description(@"Remove Event Button Design Editor Screen")]
    public static LocalisableString RemoveEvent { get; } = new TranslatableString(GetKey(@"RemoveEvent"), @"Remove Event");

    /// <summary>
    /// "Speed Multiplier"
    /// </summary>
    [Description(@"Speed Multiplier Label Design Editor Screen")]
    public static LocalisableString SpeedMultiplier { get; } = new TranslatableString(GetKey(@"SpeedMultiplier"), "Speed Multiplier");

    /// <summary>
    /// "A keyframe already exists at this time"
    /// </summary>
    [Description(@"Keyframe Already Exist Alert Design Editor Screen")]
    public static LocalisableString KeyframeAlreadyExists { get; } = new TranslatableString(GetKey(@"KeyframeAlreadyExists"), @"A keyframe already exists at this time");

    /// <summary>
    /// "Initialize scripting on this map"
    /// </summary>
    [Description(@"Initialize Scripting Tooltip Design Editor Screen")]
    public static LocalisableString InitializeScripting { get; } = new TranslatableString(GetKey(@"InitializeScripting"), "Initialize scripting on this map");

    /// <summary>
    /// "Create required folders and files for scripting."
    /// </summary>
    [Description(@"Initialize Scripting Tooltip Desc Design Editor Screen")]
    public static LocalisableString InitializeScriptingDesc { get; } = new TranslatableString(GetKey(@"InitializeScriptingDesc"), "Create required folders and files for scripting.");

    /// <summary>
    /// "Open with VSCode"
    /// </summary>
    [Description(@"Open With VSCode Tooltip Design Editor Screen")]
    public static LocalisableString OpenWithVSCode { get; } = new TranslatableString(GetKey(@"OpenWithVSCode"), "Open with VSCode");

    /// <summary>
    /// "Open the scripting folder with VSCode (requires VSCode to be installed).\n\nIf you don't have VSCode installed, it will open https://code.visualstudio.com/"
    /// </summary>
    [Description(@"Open With VSCode Tooltip Desc Design Editor Screen")]
    public static LocalisableString OpenWithVSCodeDesc { get; } = new TranslatableString(GetKey(@"OpenWithVSCodeDesc"), @"Open the scripting folder with VSCode (requires VSCode to be installed).

If you don't have VSCode installed, it will open https://code.visualstudio.com/");

    /// <summary>
    /// "Start/Stop Scripting"
    /// </summary>
    [Description(@"Start/Stop Scripting Tooltip Design Editor Screen")]
    public static LocalisableString StartStopScripting { get; } = new TranslatableString(GetKey(@"StartStopScripting"), "Start/Stop Scripting");

    /// <summary>
    /// "Start or stop the scripting engine."
    /// </summary>
    [Description(@"Start/Stop Scripting Tooltip Desc Design Editor Screen")]
    public static LocalisableString StartStopScriptingDesc { get; } = new TranslatableString(GetKey(@"StartStopScriptingDesc"), "Start or stop the scripting engine.");

    /// <summary>
    /// "Automatic Handling"
    /// </summary>
    [Description(@"Automatic Handling Tooltip Design Editor Screen")]
    public static LocalisableString AutomaticHandling { get; } = new TranslatableString(GetKey(@"AutomaticHandling"), @"Automatic Handling");

    /// <summary>
    /// "Let the script handle entirely the process of scripting.Check Wiki for more information."
    /// </summary>
    [Description(@"Automatic Handling Tooltip Desc Design Editor Screen")]
    public static LocalisableString AutomaticHandlingDesc { get; } = new TranslatableString(GetKey(@"AutomaticHandlingDesc"), @"Let the script handle entirely the process of scripting.Check Wiki for more information.");

    /// <summary>
    /// "Could not open Visual Studio Code"
    /// </summary>
    [Description(@"Error while opening VSCode Alert Design Editor Screen")]
    public static LocalisableString OpenVSError { get; } = new TranslatableString(GetKey(@"OpenVSError"), @"Could not open Visual Studio Code");

    /// <summary>
    /// "Click here to start\ntracking the BPM\n\nPrepare yourself to tap\nany key to the beat\nof the song"
    /// </summary>
    [Description(@"Metronome Area Description Label on Timing Editor Screen")]
    public static LocalisableString MetronomeAreaDesc { get; } = new TranslatableString(GetKey(@"MetronomeAreaDesc"), @"Click here to start
tracking the BPM

Prepare yourself to tap
any key to the beat
of the song");

    /// <summary>
    /// "Please review the offset to adjust and match the first beat of the song"
    /// </summary>
    [Description(@"Metronome Area Success Alert on Timing Editor Screen")]
    public static LocalisableString MetronomeAreaDone { get; } = new TranslatableString(GetKey(@"MetronomeAreaDone"), @"Please review the offset to adjust and match the first beat of the song");

    /// <summary>
    /// "Please select/create a BPM point to begin BPM Tapping"
    /// </summary>
    [Description(@"Metronome Area No BPM Change Alert on Timing Editor Screen")]
    public static LocalisableString MetronomeAreaNoBpmChange { get; } = new TranslatableString(GetKey(@"MetronomeAreaNoBpmChange"), @"Please select/create a BPM point to begin BPM Tapping");

    /// <summary>
    /// "tap any keys of your keyboard\nto track the song's BPM"
    /// </summary>
    [Description(@"Metronome Area Tap To BPM Alert on Timing Editor Screen")]
    public static LocalisableString MetronomeAreaTapToBpm { get; } = new TranslatableString(GetKey(@"MetronomeAreaTapToBpm"), @"tap any keys of your keyboard
to track the song's BPM");

    /// <summary>
    /// "Continue tapping !"
    /// </summary>
    [Description(@"Metronome Area Tapping Continue Without Countdown on Timing Editor Screen")]
    public static LocalisableString ContinueTappingNoCountdown { get; } = new TranslatableString(GetKey(@"ContinueTappingNoCountdown"), @"Continue tapping !");

    /// <summary>
    /// "Continue tapping ! {0} left"
    /// </summary>
    [Description(@"Metronome Area Tapping Continue With Countdown on Timing Editor Screen, {0} being the number of hit left")]
    public static LocalisableString ContinueTappingCountdown(int left) => new TranslatableString(GetKey(@"ContinueTappingCountdown"), @"Continue tapping ! {0} left", left);

    /// <summary>
    /// "Saved"
    /// </summary>
    [Description(@"Saved Confirmation Alert on Timing Editor Screen")]
    public static LocalisableString Saved { get; } = new TranslatableString(GetKey(@"Saved"), @"Saved");

    /// <summary>
    /// "Files"
    /// </summary>
    [Description(@"File TopBar Button on Editor Screen")]
    public static LocalisableString Files { get; } = new TranslatableString(GetKey(@"Files"), @"Files");

    /// <summary>
    /// "Editor"
    /// </summary>
    [Description(@"Editor title on topBar")]
    public static LocalisableString Editor { get; } = new TranslatableString(GetKey(@"Editor"), @"Editor");

    /// <summary>
    /// "Select a Event or create a new one !"
    /// </summary>
    [Description(@"Editor placeholde on timing screen")]
    public static LocalisableString SelectEvent { get; } = new TranslatableString(GetKey(@"SelectEvent"), @"Select a Event or create a new one !");

    /// <summary>
    /// "Cell Division"
    /// </summary>
    [Description(@"Cell division BPM Editor Slider")]
    public static LocalisableString CellDivision { get; } = new TranslatableString(GetKey(@"CellDivision"), @"Cell Division");

    /// <summary>
    /// "Use absolute timing scroll"
    /// </summary>
    [Description(@"Editor Timing absolute scroll toggle switch")]
    public static LocalisableString AbsoluteTimingToggle { get; } = new TranslatableString(GetKey(@"AbsoluteTimingToggle"), @"Use absolute timing scroll");

    /// <summary>
    /// "Hear BeatSnap sounds"
    /// </summary>
    [Description(@"Editor Timing BeatSnap Hearing toggle switch")]
    public static LocalisableString HearSubTimingSounds { get; } = new TranslatableString(GetKey(@"HearSubTimingSounds"), @"Hear BeatSnap sounds");

    /// <summary>
    /// "Hit Sounds"
    /// </summary>
    [Description(@"Editor Compose HitSounds label")]
    public static LocalisableString HitSounds { get; } = new TranslatableString(GetKey(@"HitSounds"), @"Hit Sounds");

    /// <summary>
    /// "Mode"
    /// </summary>
    [Description(@"Editor Compose Mode (Select/Compose) label")]
    public static LocalisableString Mode { get; } = new TranslatableString(GetKey(@"Mode"), @"Mode");

    /// <summary>
    /// "Hit Sound Group"
    /// </summary>
    [Description(@"Editor Compose Hit Sounds Groups label")]
    public static LocalisableString HitsoundGroup { get; } = new TranslatableString(GetKey(@"HitsoundGroup"), @"Hit Sound Group");

    /// <summary>
    /// "Note Velocity"
    /// </summary>
    [Description(@"Editor Compose Note Velocity label")]
    public static LocalisableString NoteVelocity { get; } = new TranslatableString(GetKey(@"NoteVelocity"), @"Note Velocity");

    /// <summary>
    /// "Note Volume"
    /// </summary>
    [Description(@"Editor Compose Note Velocity label")]
    public static LocalisableString NoteVolume { get; } = new TranslatableString(GetKey(@"NoteVolume"), @"Note Volume");

    /// <summary>
    /// "Lock note movement"
    /// </summary>
    [Description(@"Editor Compose Lock Notes Movement tooltip")]
    public static LocalisableString LockNoteMovements { get; } = new TranslatableString(GetKey(@"LockNoteMovements"), @"Lock note movement");

    /// <summary>
    /// "Unlock note movement"
    /// </summary>
    [Description(@"Editor Compose Lock Notes Movement tooltip")]
    public static LocalisableString UnlockNoteMovements { get; } = new TranslatableString(GetKey(@"UnlockNoteMovements"), @"Unlock note movement");

    /// <summary>
    /// "Lock"
    /// </summary>
    [Description(@"Editor Compose Lock Notes Movement label")]
    public static LocalisableString Lock { get; } = new TranslatableString(GetKey(@"Lock"), @"Lock");

    /// <summary>
    /// "Cannot expend note. The nearest sub-beat is already occupied."
    /// </summary>
    [Description(@"Editor Select Error label trying to expand a single note when nearest sub-beat is occupied")]
    public static LocalisableString CannotExpend { get; } = new TranslatableString(GetKey(@"CannotExpend"), @"Cannot expend note. The nearest sub-beat is already occupied.");

    /// <summary>
    /// "Bookmarks"
    /// </summary>
    [Description(@"Bookmarks label inside editor")]
    public static LocalisableString Bookmarks { get; } = new TranslatableString(GetKey(@"Bookmarks"), @"Bookmarks");

    /// <summary>
    /// "No bookmarks, press B to add one at current time."
    /// </summary>
    [Description(@"No Bookarks explicative text inside the bookmarks menu")]
    public static LocalisableString NoBookmarksWarn { get; } = new TranslatableString(GetKey(@"NoBookmarksWarn"), @"No bookmarks, press B to add one at current time.");

    /// <summary>
    /// "Can only quick access 10 first bookmarks"
    /// </summary>
    [Description(@"Tooltip when bookmark is out of quick access")]
    public static LocalisableString BookmarksNoAccess { get; } = new TranslatableString(GetKey(@"BookmarksNoAccess"), @"Can only quick access 10 first bookmarks");

    /// <summary>
    /// "ALT + {0} or KEYPAD_{0}"
    /// </summary>
    [Description(@"Tooltip Description to quick access a bookmark")]
    public static LocalisableString BookmarksAccess(int index)
        => new TranslatableString(GetKey(@"BookmarksAccess"), @"ALT + {0} or KEYPAD_{0}", index);

    /// <summary>
    /// "Click to Seek Bookmark"
    /// </summary>
    [Description(@"Tooltip to indicate the bookmark click behaviour")]
    public static LocalisableString ClickToAccessBookmark { get; } = new TranslatableString(GetKey(@"ClickToAccessBookmark"), @"Click to Seek Bookmark");

    /// <summary>
    /// "Using map's global Hitsounds"
    /// </summary>
    [Description(@"Tooltip to notice the user is using the map's global hitsounds")]
    public static LocalisableString GlobalHitsoundNotice { get; } = new TranslatableString(GetKey(@"GlobalHitsoundNotice"), @"Using map's global Hitsounds");

    /// <summary>
    /// "Using Game's global Hitsounds"
    /// </summary>
    [Description(@"Tooltip to notice the user is using the game's global hitsounds")]
    public static LocalisableString GameHitsoundNotice { get; } = new TranslatableString(GetKey(@"GameHitsoundNotice"), @"Using Game's global Hitsounds");

    /// <summary>
    /// "Using map's grouped Hitsound"
    /// </summary>
    [Description(@"Tooltip to notice the user is using the map's grouped hitsound")]
    public static LocalisableString GroupHitsoundNotice { get; } = new TranslatableString(GetKey(@"GroupHitsoundNotice"), @"Using map's grouped Hitsound");

    /// <summary>
    /// "filename should be '{0}' where [x] is the group (from 0 to N)"
    /// </summary>
    [Description(@"Tooltip Description to explain how hitsounds works")]
    public static LocalisableString HitsoundNamingTutorial(string filename)
        => new TranslatableString(GetKey(@"HitsoundNamingTutorial"), @"filename should be '{0}' where [x] is the group (from 0 to N)", filename);

    /// <summary>
    /// "Create any of the following files to add a hitsound group :"
    /// </summary>
    [Description(@"Phrase onto Timing menu in editor to explicit the naming of the files")]
    public static LocalisableString AddAnyHitsoundOfGroup { get; } = new TranslatableString(GetKey(@"AddAnyHitsoundOfGroup"), @"Create any of the following files to add a hitsound group :");

    /// <summary>
    /// "Publish"
    /// </summary>
    [Description(@"Publish text on publish button on under File editor topscreen toolbar")]
    public static LocalisableString Publish { get; } = new TranslatableString(GetKey(@"Publish"), "Publish");

    /// <summary>
    /// "You are going to publish/update your map on the server, are you sure you want to do this ?"
    /// </summary>
    [Description(@"Publish text on publish button on under File editor topscreen toolbar")]
    public static LocalisableString PublishDesc { get; } = new TranslatableString(GetKey(@"PublishDesc"), @"You are going to publish/update your map on the server, are you sure you want to do this ?");

    /// <summary>
    /// "Edit"
    /// </summary>
    [Description(@"Edit text on topscreen toolbar")]
    public static LocalisableString Edit { get; } = new TranslatableString(GetKey(@"Edit"), "Edit");

    /// <summary>
    /// "Hitsounds reloaded."
    /// </summary>
    [Description(@"Alert message when successfully reloaded hitsounds")]
    public static LocalisableString HitsoundsReloaded { get; } = new TranslatableString(GetKey(@"HitsoundsReloaded"), "Hitsounds reloaded.");

    /// <summary>
    /// "Sprite"
    /// </summary>
    [Description(@"Designable Sprite label default name value on Editor Design")]
    public static LocalisableString DesignableSprite { get; } = new TranslatableString(GetKey(@"DesignableSprite"), @"Sprite");

    /// <summary>
    /// "Text"
    /// </summary>
    [Description(@"Designable Text label default name value on Editor Design")]
    public static LocalisableString DesignableText { get; } = new TranslatableString(GetKey(@"DesignableText"), @"Text");

    /// <summary>
    /// "Container"
    /// </summary>
    [Description(@"Designable Container label default name value on Editor Design")]
    public static LocalisableString DesignableContainer { get; } = new TranslatableString(GetKey(@"DesignableContainer"), @"Container");

    /// <summary>
    /// "Unknown Element"
    /// </summary>
    [Description(@"Designable Element label default name value on Editor Design")]
    public static LocalisableString DesignableElement { get; } = new TranslatableString(GetKey(@"DesignableElement"), @"Unknown Element");

    /// <summary>
    /// "Box"
    /// </summary>
    [Description(@"Designable Box label default name value on Editor Design")]
    public static LocalisableString DesignableBox { get; } = new TranslatableString(GetKey(@"DesignableBox"), @"Box");

    /// <summary>
    /// "Too many keyframes"
    /// </summary>
    [Description(@"Tooltip text on a timeline when the track possess too many keyframes to render correctly")]
    public static LocalisableString TimelineCantRenderKeyframes { get; } = new TranslatableString(GetKey(@"TimelineCantRenderKeyframes"), @"Too many keyframes");
    /// <summary>
    /// "Keyframes can't be rendered correctly.\nOnly the curve will be rendered."
    /// </summary>
    [Description(@"Tooltip description on a timeline when the track possess too many keyframes to render correctly")]
    public static LocalisableString TimelineCantRenderKeyframesDesc { get; } = new TranslatableString(GetKey(@"TimelineCantRenderKeyframesDesc"), @"Keyframes can't be rendered correctly.
Only the curve will be rendered.");
    /// <summary>
    /// "{0} Keyframes out of bound"
    /// </summary>
    [Description(@"Tooltip Description in design keyframes to say how much are out of bounds")]
    public static LocalisableString DesignKeyframeOutOfBounds(int count) => new TranslatableString(
        GetKey(@"DesignKeyframeOutOfBounds"), @"{0} Keyframes out of bound", count);

    /// <summary>
    /// "Out of bounds keyframes can take up performances while being useless.\nit's recommended not to place all keyframes inbound."
    /// </summary>
    [Description(@"Tooltip description on a timeline when the track possess too many keyframes to render correctly")]
    public static LocalisableString DesignKeyframeOutOfBoundsDesc { get; } = new TranslatableString(GetKey(@"DesignKeyframeOutOfBoundsDesc"), @"Out of bounds keyframes can take up performances while being useless.
it's recommended not to place all keyframes inbound.");

    /// <summary>
    /// "Click to change easing"
    /// </summary>
    [Description(@"Tooltip Label On Keyframes to CTA Easing contextual menu")]
    public static LocalisableString ClickToChangeEasing { get; } = new TranslatableString(GetKey(@"ClickToChangeEasing"), @"Click to change easing");

    /// <summary>
    /// "Jump to Keyframe"
    /// </summary>
    [Description(@"Tooltip on Keyframe Inspector to jump to it.")]
    public static LocalisableString JumpToKeyframeTooltip { get; } = new TranslatableString(GetKey(@"JumpToKeyframeTooltip"), @"Jump to Keyframe");

    /// <summary>
    /// Builds the lookup key from the item literal passed in, not from the member name. Renaming a
    /// property keeps its key, and so its translations, as long as the literal stays the same.
    /// Editing only the literal moves the text to a new key that has no translation yet. Two
    /// members passing the same item share one key and so always get the same translated text.
    /// Members with different items stay apart even when their English text is identical, as
    /// DesignObjectInspector and ObjectInspector do. Parameterised entries such as BeatSnap or
    /// ContinueTappingCountdown get the same key for every argument. The value is filled into the
    /// {0} placeholder of whichever text is picked, so every translation has to keep that
    /// placeholder. A null item interpolates as empty, which gives the bare prefix followed by a
    /// colon.
    /// </summary>
    private static string GetKey(string item) => $@"{PREFIX}:{item}";
}
