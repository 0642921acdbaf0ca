using System.ComponentModel;
using osu.Framework.Localisation;

namespace NorlaRix.Game.Localisation.Strings.Modules;

/// <summary>
/// Localisation strings for <see cref="RegisterForm" />
/// </summary>
public static class RegisterFormStrings
{
    /// <summary>
    /// The prefix is built from nameof expressions, so renaming a namespace segment or this class
    /// silently changes every translation key below, and existing translations stop matching until
    /// their resource files are renamed too. For example, Welcome resolves to
    /// "Localisation.Strings.Modules.RegisterFormStrings:Welcome". The leading "NorlaRix.Game"
    /// part of the namespace is not included, since nameof yields only the last identifier of each
    /// name.
    /// </summary>
    private const string PREFIX = $@"{nameof(Localisation)}.{nameof(Strings)}.{nameof(Modules)}.{nameof(RegisterFormStrings)}";

    /// <summary>
    /// Keys take the form "PREFIX:item", where item is passed as nameof(Property). Renaming a
    /// property therefore changes its key as well. Two properties in this class must never share a
    /// name, or they would resolve to the same translation.
    /// </summary>
    private static string GetKey(string item)
        => $@"{PREFIX}:{item}";

    /// <summary>Text for the register screen, welcoming the user</summary>
    [Description(@"Text for the register screen, welcoming the user")]
    public static LocalisableString Welcome { get; } = new TranslatableString(GetKey(nameof(Welcome)), @"Welcome to the NorlaRix Network");

    /// <summary>Text on the register screen desribing the service</summary>
    [Description(@"Text on the register screen desribing the service")]
    public static LocalisableString Description { get; } = new TranslatableString(GetKey(nameof(Description)), @"Access to Online Scores, Chat and compare your performances with everyone ! and new features will come along the Alpha !");

    /// <summary>Button on register screen to open the ToS WebPage</summary>
    [Description(@"Button on register screen to open the ToS WebPage")]
    public static LocalisableString OpenToS { get; } = new TranslatableString(GetKey(nameof(OpenToS)), @"See NorlaRix's ToS");

    /// <summary>Button on register screen to open the Privacy Policy WebPage</summary>
    [Description(@"Button on register screen to open the Privacy Policy WebPage")]
    public static LocalisableString OpenPolicy { get; } = new TranslatableString(GetKey(nameof(OpenPolicy)), @"See NorlaRix's Privacy Policies");

    /// <summary>Label for the captcha field on the register screen</summary>
    [Description(@"Label for the captcha field on the register screen")]
    public static LocalisableString FillCaptcha { get; } = new TranslatableString(GetKey(nameof(FillCaptcha)), @"Please fill the captcha below");

    /// <summary>Label to indicate on the register screen that we are already logged in</summary>
    [Description(@"Label to indicate on the register screen that we are already logged in")]
    public static LocalisableString LoggedIn { get; } = new TranslatableString(GetKey(nameof(LoggedIn)), @"You are already logged in");

    /// <summary>Error label on the register screen to indicate that not all fields has been filled</summary>
    [Description(@"Error label on the register screen to indicate that not all fields has been filled")]
    public static LocalisableString FillAllFields { get; } = new TranslatableString(GetKey(nameof(FillAllFields)), @"Please fill all fields");

    /// <summary>Error label on the register screen to indicate that the user has tried too many captchas</summary>
    [Description(@"Error label on the register screen to indicate that the user has tried too many captchas")]
    public static LocalisableString TooManyCaptchas { get; } = new TranslatableString(GetKey(nameof(TooManyCaptchas)), @"Too many captcha attempts, Retry in 24h (max 20 attempts per day)");

    /// <summary>Error label on the register screen to indicate that the user has failed the captcha</summary>
    [Description(@"Error label on the register screen to indicate that the user has failed the captcha")]
    public static LocalisableString FailedCaptcha { get; } = new TranslatableString(GetKey(nameof(FailedCaptcha)), @"Wrong Captcha");

    // Label For Passwords / Captcha
    /// <summary>Validation label indicating that the password must meet the minimum length requirement.</summary>
    [Description(@"Validation label indicating that the password must meet the minimum length requirement.")]
    public static LocalisableString MinimumLength { get; } = new TranslatableString(GetKey(nameof(MinimumLength)), @"At least 12 characters");

    /// <summary>Validation label indicating that the password must contain at least one uppercase letter.</summary>
    [Description(@"Validation label indicating that the password must contain at least one uppercase letter.")]
    public static LocalisableString UppercaseRequired { get; } = new TranslatableString(GetKey(nameof(UppercaseRequired)), @"At least one uppercase letter");

    /// <summary>Validation label indicating that the password must contain at least one lowercase letter.</summary>
    [Description(@"Validation label indicating that the password must contain at least one lowercase letter.")]
    public static LocalisableString LowercaseRequired { get; } = new TranslatableString(GetKey(nameof(LowercaseRequired)), @"At least one lowercase letter");

    /// <summary>Validation label indicating that the password must contain at least one numeric digit.</summary>
    [Description(@"Validation label indicating that the password must contain at least one numeric digit.")]
    public static LocalisableString DigitRequired { get; } = new TranslatableString(GetKey(nameof(DigitRequired)), @"At least one number");

    /// <summary>Validation label indicating that the password must contain at least one special character.</summary>
    [Description(@"Validation label indicating that the password must contain at least one special character.")]
    public static LocalisableString SpecialCharacterRequired { get; } = new TranslatableString(GetKey(nameof(SpecialCharacterRequired)), @"At least one special character (!@#$%^&*)");

    /// <summary>Validation label indicating that the password must not contain four or more consecutive identical characters.</summary>
    [Description(@"Validation label indicating that the password must not contain four or more consecutive identical characters.")]
    public static LocalisableString RepeatedCharacters { get; } = new TranslatableString(GetKey(nameof(RepeatedCharacters)), @"No four consecutive identical characters");

    /// <summary>Validation label indicating that the passwords must matchs</summary>
    [Description(@"Validation label indicating that the passwords must matchs")]
    public static LocalisableString PasswordMatchCheck { get; } = new TranslatableString(GetKey(nameof(PasswordMatchCheck)), @"Both passwords matches");

    /// <summary>Notification that informs the user their account has been created and they need to verify their email.</summary>
    [Description(@"Notification that informs the user their account has been created and they need to verify their email.")]
    public static LocalisableString AccountCreated { get; } = new TranslatableString(GetKey(nameof(AccountCreated)), @"Your account has been successfully created. Please check your email to verify your account before logging in.");

    /// <summary>Clickable Call For Action to read the Terms of services</summary>
    [Description(@"Clickable Call For Action to read the Terms of services")]
    public static LocalisableString AcceptTermsP2 { get; } = new TranslatableString(GetKey(nameof(AcceptTermsP2)), @"Accept Terms of Services");

    /// <summary>
    /// First text part of the Accept ToS checkbox, {0} will be filled with <see cref="AcceptTermsP2" /> with an hyperlink pointing toward the ToS
    /// </summary>
    [Description(@"Label englobing the Clickable Sprite to accept terms, {0} being the field 'AcceptTermsP2'")]
    public static LocalisableString AcceptTermsP1 { get; } = new TranslatableString(GetKey(nameof(AcceptTermsP1)), @"To create an account you must {0}", @"{0}");
}
