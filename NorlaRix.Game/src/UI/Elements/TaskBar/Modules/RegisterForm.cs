/*
 * Builds a registration panel split into two halves. The left half shows a logo, a welcome text
 * and buttons that open the terms and privacy pages. The right half stacks four panels: the entry
 * form, a captcha step, a logged-in notice and an account-created notice, and only their Alpha
 * decides which one shows. The register button checks the fields locally in GetCaptcha and then
 * fetches a captcha image with its X-Resolver token. The continue button then calls Submit, which
 * posts the fields, token and typed answer. Both request callbacks run on this drawable's
 * Scheduler, and OnlineClient connection events can switch the visible panel at any time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Localisation.Strings.Modules;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Models.Online.Api;
using NorlaRix.Game.Online;
using NorlaRix.Game.UI.Elements.TextAreas;
using NorlaRix.Game.Utils;
using Newtonsoft.Json;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Localisation;
using osu.Framework.Platform;
using osuTK;
using FontAwesome = osu.Framework.Graphics.Sprites.FontAwesome;

namespace NorlaRix.Game.UI.Elements.TaskBar.Modules;

public partial class RegisterForm : Container
{
    /// <summary>
    /// Left half of the form, holding the logo, the description and the legal buttons. It has no
    /// Alpha changes anywhere in this class, so it stays visible.
    /// </summary>
    public Container ExplanationCont { get; set; } = null!;
    /// <summary>
    /// Right half holding the entry fields. It is also the parent of MessageResponseContainer, so
    /// hiding it hides any error message with it.
    /// </summary>
    public Container RegisterCont { get; set; } = null!;

    /// <summary>
    /// Captcha step. It shares the right half with RegisterCont, LoggedIn and AccountCreated, and
    /// Alpha alone decides which of them is seen.
    /// </summary>
    public Container CaptchaContainer { get; set; } = null!;
    public Container LoggedIn { get; set; } = null!;
    public Container AccountCreated { get; set; } = null!;

    /// <summary>
    /// Submission is refused while this is off. The register handler switches it back off on every
    /// accepted click.
    /// </summary>
    public ToggleSwitch AcceptTerms { get; set; } = null!;
    public Container AcceptTermsCont { get; set; } = null!;
    
    /// <summary>
    /// These properties are filled by osu!framework dependency injection before Load runs. The
    /// null! initialisers only satisfy nullable analysis.
    /// </summary>
    [Resolved]
    private GameBase GameBase { get; set; } = null!;
    [Resolved]
    private GameHost GameHost { get; set; } = null!;
    [Resolved]
    private OverlayManager Overlays { get; set; } = null!;
    
    [Resolved]
    private OnlineClient OnlineClient { get; set; } = null!;
    [Resolved]
    private GameConfigManager GameConfigManager { get; set; } = null!;

    /// <summary>
    /// The four entry boxes are created in Load and referenced by the validation in GetCaptcha and
    /// by the payload in Submit.
    /// </summary>
    public NorlaRixTextBox UsernameTextBox { get; set; } = null!;
    public NorlaRixTextBox MailTextBox { get; set; } = null!;
    public NorlaRixTextBoxPassword PasswordTextBox { get; set; } = null!;
    public NorlaRixTextBoxPassword PwConfirmTextBox { get; set; } = null!;
    
    /// <summary>
    /// Holds the single error line. It starts transparent and its border turns red when any message
    /// is shown. Nothing in this class fades it out again.
    /// </summary>
    public Container MessageResponseContainer { get; set; } = null!;
    public TextFlowContainer MessageResponse { get; set; } = null!;

    public Sprite Captcha { get; set; } = null!;
    /// <summary>
    /// Set from the X-Resolver header of the latest successful captcha reply. Before the first
    /// reply it is still the null! default.
    /// </summary>
    public string  CaptchaToken { get; set; } = null!;
    public NorlaRixTextBox CaptchaResponse { get; set; } = null!;
    
    /// <summary>
    /// Rule checklist shown above the form while the password box has focus. Its rows are built
    /// from PasswordUtils.Rules in that list's order.
    /// </summary>
    public Container PasswordChecklist { get; set; } = null!;
    
    
    /// <summary>
    /// True only when every rule from ValidatePassword passes.
    /// </summary>
    public bool IsPasswordValid
        => PasswordUtils.ValidatePassword(PasswordTextBox.Text).All(s => s.Value);

    /// <summary>
    /// An ordinal, case-sensitive string comparison. Two empty boxes count as matching, and the
    /// empty-field check in GetCaptcha catches that case first.
    /// </summary>
    public bool PasswordsMatch
        => PasswordTextBox.Text == PwConfirmTextBox.Text;

    /// <summary>
    /// Each rule's text is used as the key. ValidatePassword must return exactly the texts listed
    /// in PasswordUtils.Rules, or the lookup in OnPasswordTextChange throws.
    /// </summary>
    readonly Dictionary<LocalisableString, (SpriteIcon, Container)> PasswordTests = new ();

    /// <summary>
    /// A fixed 1300 by 700 frame, centred in its parent. It starts at Alpha 0, and this class never
    /// raises that, so the form stays invisible until it is faded in from outside.
    /// </summary>
    public RegisterForm()
    {
        Origin = Anchor.Centre;
        Anchor = Anchor.Centre;
        Size = new Vector2(1300, 700);
        Alpha = 0;
        Masking = true;
        Depth = 0;
        CornerRadius = 10;
        EdgeEffect = new EdgeEffectParameters
        {
            Colour = Colour4.Black.Opacity(0.5f),
            Radius = 10,
            Type = EdgeEffectType.Shadow
        };
    }

    /// <summary>
    /// Runs once at load time, after the Resolved properties are set, so OnlineClient and GameBase
    /// can be used here. The texture store comes in as a parameter.
    /// </summary>
    [BackgroundDependencyLoader]
    private void Load(TextureStore textures)
    {
        // An origin of CentreLeft at the centre anchor, together with a relative width of 0.5,
        // places this container over the right 650 pixels of the 1300-wide frame.
        AddInternal(RegisterCont = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Width              = 0.5f,
            Anchor             = Anchor.Centre,
            Origin             = Anchor.CentreLeft,
            Depth              = -1,
            Children =
            [
                new Box
                {
                    // Size One with relative sizing fills the container. At depth 1 the tint draws
                    // behind the fields added later at depth 0.
                    Size             = Vector2.One,
                    RelativeSizeAxes = Axes.Both,
                    Colour           = GameColors.Background.Darken(0.5f).Opacity(0.9f),
                    Depth            = 1
                }
            ]
        });
        
       // The mirror of RegisterCont: an origin of CentreRight at the centre anchor fills the left
       // half.
       AddInternal(ExplanationCont = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Width              = 0.5f,
            Anchor             = Anchor.Centre,
            Origin             = Anchor.CentreRight,
            Depth              = -1,
            Children =
            [
                new Sprite
                {
                    // A bottom-centre origin at Y -90 puts the logo above the vertical centre. The
                    // welcome text ends at -10 and the description starts at 0, so the three stack
                    // downward without overlapping.
                    Texture = textures.Get(@"register/pelmerel-logo.png"),
                    Size    = Vector2.One * 200,
                    Y       = -90,
                    Anchor  = Anchor.Centre,
                    Origin  = Anchor.BottomCentre,
                    Depth   = -1
                },
                new TextFlowContainer(s => s.Font = new FontUsage("Mercy", 40))
                {
                    Text             = RegisterFormStrings.Welcome,
                    Y                = -10,
                    AutoSizeAxes     = Axes.Y,
                    RelativeSizeAxes = Axes.X,
                    Width            = 0.9f,
                    Anchor           = Anchor.Centre,
                    Origin           = Anchor.BottomCentre,
                    TextAnchor       = Anchor.TopCentre,
                    Depth            = -1
                },
                new TextFlowContainer(s => s.Font = new FontUsage("Varela", 30))
                {
                    Text         = RegisterFormStrings.Description,
                    Y            = 0,
                    Anchor       = Anchor.Centre,
                    Origin       = Anchor.TopCentre,
                    Depth        = -1,
                    Width = 0.9f,
                    RelativeSizeAxes = Axes.X,
                    TextAnchor = Anchor.TopCentre
                },
                new UIButton(RegisterFormStrings.OpenToS, new Vector2(0, 120), new Vector2(500, 50), GameColors.Secondary, () => GameBase.Open(@"https://game-portal.example/wiki/legal/Terms"), Anchor.Centre, Anchor.TopCentre),
                new UIButton(RegisterFormStrings.OpenPolicy, new Vector2(0, 180), new Vector2(500, 50), GameColors.Secondary, () => GameBase.Open(@"https://game-portal.example/wiki/legal/Privacy"), Anchor.Centre, Anchor.TopCentre),
                new Box
                {
                    Size = Vector2.One, RelativeSizeAxes = Axes.Both, Colour = Colour4.Black.Opacity(0.8f), Depth = 0.9f
                }
            ]
        });

        // The wallpaper fills the whole frame at depth 1, behind both halves at depth -1, and
        // shows through their translucent tints.
        Add(new Sprite
        {
            Texture          = textures.Get(@"register/wp.png"),
            Size             = Vector2.One,
            RelativeSizeAxes = Axes.Both,
            FillMode         = FillMode.Fill,
            Anchor           = Anchor.Centre,
            Origin           = Anchor.Centre,
            Depth            = 1
        });
        // In osu!framework a higher depth draws further back. At depth 1.5 this black box sits
        // behind the wallpaper at depth 1.
        Add(new BlockingBox
        {
            Colour           = Colour4.Black,
            Size             = Vector2.One,
            RelativeSizeAxes = Axes.Both,
            FillMode         = FillMode.Fill,
            Anchor           = Anchor.Centre,
            Origin           = Anchor.Centre,
            Depth            = 1.5f
        });
       
        // Vertical layout from the centre: username spans -150 to -100, e-mail -90 to -40,
        // password -10 to 40, confirmation 50 to 100, terms 140, and the register button 180 to
        // 250. The message box sits above them all, from -250 to -180.
        RegisterCont.AddRange([
            
            (UsernameTextBox = new NorlaRixTextBox
            {
                PlaceholderText = GlobalStrings.Username,
                Y               = -100,
                Anchor          = Anchor.Centre,
                Origin          = Anchor.BottomCentre,
                Width           = 500,
                Height          = 50,
                EdgeEffect = new EdgeEffectParameters
                {
                    Type   = EdgeEffectType.Shadow,
                    Colour = Colour4.Black.Opacity(0.4f),
                    Radius = 10
                },
                BackgroundColour = GameColors.Foreground1,
                CommitOnFocusLost = false
            }),
            (MailTextBox = new NorlaRixTextBox
            {
                PlaceholderText = PelmerelNetworkStrings.Email,
                Y               = -40,
                Anchor          = Anchor.Centre,
                Origin          = Anchor.BottomCentre,
                Width           = 500,
                Height          = 50,
                EdgeEffect = new EdgeEffectParameters
                {
                    Type   = EdgeEffectType.Shadow,
                    Colour = Colour4.Black.Opacity(0.4f),
                    Radius = 10
                },
                BackgroundColour = GameColors.Foreground1,
                CommitOnFocusLost = false
            }),
            (PasswordTextBox = new NorlaRixTextBoxPassword
            {
                PlaceholderText  = GlobalStrings.Password,
                Y                = -10,
                Anchor           = Anchor.Centre,
                Origin           = Anchor.TopCentre,
                Width            = 500,
                Height           = 50,
                BackgroundColour = GameColors.Foreground1,
                CommitOnFocusLost = false,
                EdgeEffect = new EdgeEffectParameters
                {
                    Type   = EdgeEffectType.Shadow,
                    Colour = Colour4.Black.Opacity(0.4f),
                    Radius = 10
                }
            }),
            (PwConfirmTextBox = new NorlaRixTextBoxPassword
            {
                PlaceholderText = PelmerelNetworkStrings.ConfirmPassword,
                Y               = 50,
                Anchor          = Anchor.Centre,
                Origin          = Anchor.TopCentre,
                Width           = 500,
                Height          = 50,
                EdgeEffect = new EdgeEffectParameters
                {
                    Type   = EdgeEffectType.Shadow,
                    Colour = Colour4.Black.Opacity(0.4f),
                    Radius = 10
                },
                BackgroundColour = GameColors.Foreground1,
                CommitOnFocusLost = false
            }),
            (_registerButton = new UIButton(ModulesStrings.Register, new Vector2(0, 180), new Vector2(500, 70), GameColors.Secondary, () =>
            {
                // The terms check comes first, so a click with the toggle off does not dim the
                // button or run any validation.
                if (!AcceptTerms.State)
                {
                    // The mouse pointer is moved onto the toggle and the toggle is focused, so the
                    // player sees what still has to be done.
                    GetContainingInputManager()!.CurrentState.Mouse.Position = AcceptTerms.ScreenSpaceDrawQuad.Centre;
                    // Nothing else is changed, so the button stays enabled and the user can click
                    // again once the toggle is on.
                    GetContainingFocusManager()!.ChangeFocus(AcceptTerms);
                    return;
                }
                // Acceptance is cleared on every attempt, so a retry after a failure needs the
                // toggle switched on again.
                AcceptTerms.State = false;
                // The register button stays disabled until a validation failure or a server reply
                // turns it back on.
                _registerButton.HandleInput = false;
                // At Alpha 0.5 the button looks disabled while HandleInput is off.
                _registerButton.Alpha       = 0.5f;
                // Validation and the captcha fetch both happen in GetCaptcha. Each of its exits
                // either re-enables this button or moves on to the captcha panel.
                GetCaptcha();
            }, Anchor.Centre, Anchor.TopCentre)),
            (MessageResponseContainer = new Container
            {
                Y = -180,
                Width = 500,
                Height = 70,
                Alpha = 0,
                Masking = true,
                CornerRadius = 10,
                Anchor = Anchor.Centre,
                Origin = Anchor.BottomCentre,
                BorderThickness  = 3,
                BorderColour = Colour4.DodgerBlue,
                Children =
                [
                    new Box
                    {
                        // The translucent black box draws behind the message text because of its
                        // depth of 1.
                        Colour = Colour4.Black.Opacity(0.7f),
                        RelativeSizeAxes = Axes.Both,
                        Depth = 1
                    },
                    MessageResponse = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 25))
                    {
                        Text             = "",
                        TextAnchor          = Anchor.Centre,
                        RelativeSizeAxes = Axes.Both,
                        Margin = new MarginPadding(5),
                        Y = -5
                    }
                ]
            })
        ]);

        #region Password Checklist

        // This checklist and the match box below share the same position. Each is shown only while
        // its own password box has focus.
        PasswordChecklist = new Container
        {
            Width    = 550,
            AutoSizeAxes = Axes.Y,
            Alpha    = 0,
            Child = new Box{RelativeSizeAxes = Axes.Both, Colour = GameColors.Foreground1},
            Masking = true,
            CornerRadius = 10,
            Depth = -1,
            Y = -15,
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre
        };
    
        // The vertical fill flow stacks one row per rule with 5 pixels between rows. With
        // AutoSizeAxes Y the checklist's height grows with the number of rules.
        FillFlowContainer fillFlow = new FillFlowContainer
        {
            AutoSizeAxes = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Padding   = new MarginPadding{Horizontal = 10 ,Vertical = 5},
            Spacing   = new Vector2(0, 5),
            Direction = FillDirection.Vertical,
            Depth     = -1
        };

        // Only the text of each rule is used here. The second element of each entry is ignored
        // while building the rows.
        foreach (var (text, _) in PasswordUtils.Rules)
        {
            // Every row starts with the cross icon and red colour, as failing.
            // OnPasswordTextChange sets the real state on focus and on each edit.
            var spriteIcon = new SpriteIcon
            {
                Size   = new Vector2(25),
                Icon   = FontAwesome.Regular.TimesCircle
            };
        
            // X 30 leaves room for the 25-pixel icon at the row's left edge, and Y 2.5 lines the
            // text up with it.
            var textFlow = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 20))
            {
                Text      = text,
                Width     = 500,
                AutoSizeAxes     = Axes.Y,
                X         = 30,
                Y         = 2.5f
            };
        
            // The red colour is set on the row container, so it tints both the icon and the text
            // together.
            var instruction = new Container
            {
                AutoSizeAxes     = Axes.Y,
                RelativeSizeAxes = Axes.X,
                Colour           = Colour4.Red,
                Children =
                [
                    spriteIcon,
                    textFlow
                ]
            };
            fillFlow.Add(instruction);
            // Assigning through the indexer means a repeated text replaces the earlier entry
            // rather than throwing.
            PasswordTests[text] = (spriteIcon, instruction);
        }
    
        PasswordChecklist.Add(fillFlow);
        #endregion
    
        RegisterCont.Add(PasswordChecklist);
        // Same size and position as PasswordChecklist. The two never show together because each is
        // tied to the focus of a different box.
        confirmChecks = new Container
        {
            Width    = 550,
            AutoSizeAxes = Axes.Y,
            Alpha    = 0,
            Child = new Box{RelativeSizeAxes = Axes.Both, Colour = GameColors.Foreground1},
            Masking = true,
            CornerRadius = 10,
            Depth = -1,
            Y = -15,
            Anchor = Anchor.Centre,
            Origin = Anchor.BottomCentre
        };
        
        
        // The single icon, text and container below form a one-row copy of the checklist layout
        // for the match test.
        var cfHead = new SpriteIcon
        {
            Size   = new Vector2(25),
            Icon   = FontAwesome.Regular.TimesCircle
        };
        
        var cfText = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 20))
        {
            Text      = RegisterFormStrings.PasswordMatchCheck,
            Width     = 500,
            AutoSizeAxes     = Axes.Y,
            X         = 30,
            Y         = 2.5f
        };
        
        var cfContainer = new Container
        {
            AutoSizeAxes     = Axes.Y,
            RelativeSizeAxes = Axes.X,
            Colour           = Colour4.Red,
            Children =
            [
                cfHead,
                cfText
            ],
            Padding = new MarginPadding{Vertical = 5 ,Horizontal = 10}
        };

        // The match check compares plain text. Empty against empty counts as a match.
        Action updatePasswordMatch = () =>
        {
            // This repeats the comparison in PasswordsMatch. Both sides are read fresh on every
            // call.
            var isMatch = PasswordTextBox.Text == PwConfirmTextBox.Text;
            cfHead.Icon   = isMatch ? FontAwesome.Regular.CheckCircle : FontAwesome.Regular.TimesCircle;
            cfContainer.Colour = isMatch ? GameColors.Tertiary : Colour4.Red;
        };
        // Only edits in the confirmation box update the match check. Edits in the first box show
        // up the next time the confirmation box gains or loses focus.
        PwConfirmTextBox.OnTextChanged += updatePasswordMatch;
        
        confirmChecks.Add(cfContainer);
        RegisterCont.Add(confirmChecks);
        
        // Focusing the password box refreshes every rule before the checklist fades in.
        PasswordTextBox.FocusChanged += OnPasswordTextBoxFocus;
        PasswordTextBox.OnTextChanged += OnPasswordTextChange;
        // The focus handler for the confirmation box mirrors OnPasswordTextBoxFocus, with the same
        // fade times.
        PwConfirmTextBox.FocusChanged += b =>
        {
            // The panel fades in over 100 ms on focus and out over 300 ms on blur.
            confirmChecks.FadeTo(b ? 1 : 0, b ? 100 : 300, Easing.Out);
            // Recomputing here picks up any edits made in the first password box since the last
            // check.
            updatePasswordMatch();
        };
        
        // The container has a width but no height, so its children sit centred on the line at Y
        // 140. The toggle's own centre sits on the container's left edge.
        AcceptTermsCont = new Container
        {
            Y = 140,
            Width = 450,
            Anchor = Anchor.Centre,
            Origin = Anchor.TopCentre,
            Children =
            [
                AcceptTerms = new ToggleSwitch(GameColors.Secondary)
                {
                    Anchor   = Anchor.CentreLeft,
                    Origin   = Anchor.Centre,
                }
            ]
        };

        // X 50 leaves room for the toggle to the left of the terms sentence.
        TextFlowContainer tfc = new TextFlowContainer(s => s.Font = new FontUsage("Varela", 20))
        {
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            AutoSizeAxes = Axes.Y,
            Width = 400,
            X = 50
        };
        
        string[] parts = RegisterFormStrings.AcceptTermsP1.ToString().Split("{0}");

        if (parts.Length != 2)
        {
            // With no placeholder Split gives one part, and with two placeholders it gives three.
            // Either one throws here and stops the form from loading.
            throw new Exception("Terms string is not formatted correctly.");
        }
        
        // Blank halves are skipped so a placeholder at either end adds no empty text run.
        if (parts[0].Trim().Length > 0)
        {
            // Trim is used only for the emptiness test. The part is added untrimmed, so the spaces
            // next to the link are kept.
            tfc.AddText(parts[0]);
        }
        // The link text comes from a separate string, AcceptTermsP2, and opens the terms page,
        // just like the button on the left half.
        tfc.AddText(new ClickableText
        {
            Text          = RegisterFormStrings.AcceptTermsP2,
            OriginColour  = GameColors.Secondary,
            HoverColour   = GameColors.SecondarySubtle,
            OnClickEvents = () => GameBase.Open("https://game-portal.example/wiki/legal/Terms")
        });
        if (parts[1].Trim().Length > 0)
        {
            tfc.AddText(parts[1]);
        }
        
        AcceptTermsCont.Add(tfc);
        RegisterCont.Add(AcceptTermsCont);
        
        // CommitOnFocusLost is off on every field, so a commit only comes from pressing Enter.
        // Focus moving by tab or click does not set off this chain.
        UsernameTextBox.OnCommit += (_, _) => { GetContainingInputManager()!.ChangeFocus(MailTextBox); };
        
        MailTextBox.OnCommit += (_, _) => { GetContainingInputManager()!.ChangeFocus(PasswordTextBox); };

        PasswordTextBox.OnCommit += (_, _) => GetContainingInputManager()!.ChangeFocus(PwConfirmTextBox);

        // Enter in the last box acts as a click on the register button, so it goes through the
        // same terms check and validation.
        PwConfirmTextBox.OnCommit += (_, _) => { _registerButton.TriggerClick(); };
        // The captcha panel occupies the right half like RegisterCont and is shown in its place
        // once validation passes.
        AddInternal(CaptchaContainer = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Width              = 0.5f,
            Anchor             = Anchor.Centre,
            Origin             = Anchor.CentreLeft,
            Depth              = -1,
            Children =
            [
                new Box
                {
                    // Each of the three right-half panels uses the same full-size tint at depth 1
                    // behind its content.
                    Size             = Vector2.One,
                    RelativeSizeAxes = Axes.Both,
                    Colour           = GameColors.Background.Opacity(0.9f),
                    Depth            = 1
                },
                new Container
                {
                    Width            = 280,
                    Height           = 90,
                    Y                = -25,
                    Scale            = new Vector2(1.25f),
                    Masking          = true,
                    CornerRadius     = 10,
                    BorderThickness  = 2,
                    Anchor           = Anchor.Centre,
                    Origin           = Anchor.BottomCentre,
                    BorderColour     = Colour4.White.Darken(0.5f),
                    EdgeEffect = new EdgeEffectParameters
                    {
                        Type   = EdgeEffectType.Shadow,
                        Colour = Colour4.Black.Opacity(0.4f)
                    },
                    Children = new Drawable[]
                    {
                        Captcha = new Sprite
                        {
                            RelativeSizeAxes = Axes.Both,
                            FillMode         = FillMode.Fill,
                            Anchor           = Anchor.Centre,
                            Origin           = Anchor.Centre,
                            Depth            = -1,
                            Alpha = 0
                        },
                        new Box
                        {
                            RelativeSizeAxes = Axes.Both,
                            Colour           = Colour4.Black.Opacity(0.6f),
                            Depth            = 1
                        }
                    }
                }
            , CaptchaResponse = new NorlaRixTextBox()
                {
                    Width = 350,
                    Height = 70,
                    Y = 25,
                    Anchor = Anchor.Centre,
                    Origin = Anchor.TopCentre,
                    BackgroundColour = Colour4.Black.Opacity(0.7f),
                    PlaceholderText = "Captcha",
                    EdgeEffect = new EdgeEffectParameters
                    {
                        Type = EdgeEffectType.Shadow,
                        Colour = Colour4.Black.Opacity(0.4f)
                    },
                    CommitOnFocusLost = false
                },
                new SpriteText
                {
                    Anchor           = Anchor.Centre,
                    Origin           = Anchor.BottomCentre,
                    Text             = RegisterFormStrings.FillCaptcha,
                    Font = new FontUsage("Varela", 30),
                    Y                = -200
                }, (_captchaButton =
                    new UIButton(GlobalStrings.Continue, new Vector2(0, 130), new Vector2(350, 70), GameColors.Secondary,
                        () =>
                        {
                            // This button stays disabled until Submit's callback re-enables it.
                            _captchaButton.HandleInput = false;
                            // Dimming and disabling happen before Submit, so a double click cannot
                            // send two requests.
                            _captchaButton.Alpha       = 0.5f;
                            Submit();
                        },
                        Anchor.Centre, Anchor.TopCentre))
            ]
        });

        // No Alpha is set here, so this panel starts visible. The connection check at the end of
        // Load hides it when there is no live connection.
        AddInternal(LoggedIn = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Width              = 0.5f,
            Anchor             = Anchor.Centre,
            Origin             = Anchor.CentreLeft,
            Depth              = -1,
            Children =
            [
                new Box
                {
                    Size             = Vector2.One,
                    RelativeSizeAxes = Axes.Both,
                    Colour           = GameColors.Background.Opacity(0.9f),
                    Depth            = 1
                },
                new SpriteText
                {
                    Anchor           = Anchor.Centre,
                    Origin           = Anchor.Centre,
                    Text             = RegisterFormStrings.LoggedIn,
                    Font = new FontUsage("Varela", 50),
                    Y                = -200
                }
            ]
        });
        
        // Shown only by a successful registration in Submit. Connect and disconnect events hide it
        // again.
        AddInternal(AccountCreated = new Container
        {
            RelativeSizeAxes = Axes.Both,
            Width              = 0.5f,
            Anchor             = Anchor.Centre,
            Origin             = Anchor.CentreLeft,
            Alpha              = 0f,
            Depth              = -1,
            Children =
            [
                new Box
                {
                    Size             = Vector2.One,
                    RelativeSizeAxes = Axes.Both,
                    Colour           = GameColors.Background.Opacity(0.9f),
                    Depth            = 1
                },
                new TextFlowContainer(s => s.Font = new FontUsage("Varela", 50))
                {
                    Anchor           = Anchor.Centre,
                    Origin           = Anchor.Centre,
                    Text = RegisterFormStrings.AccountCreated,
                    RelativeSizeAxes = Axes.X,
                    AutoSizeAxes     = Axes.Y,
                    TextAnchor       = Anchor.Centre,
                }
            ]
        });
        

        // When the form is built, a live connection shows only the logged-in panel, and no
        // connection shows only the register panel.
        if (!OnlineClient.ClientLiveConnected) 
        {
            // AccountCreated already starts at 0 and RegisterCont keeps its default of 1, so only
            // these two need hiding.
            CaptchaContainer.Alpha = 0;
            LoggedIn.Alpha         = 0;
        }
        else
        {
            // LoggedIn keeps its default Alpha of 1 here.
            RegisterCont.Alpha = 0;
            CaptchaContainer.Alpha = 0;
        }
        // Later connect and disconnect events switch the panels instantly, without fades.
        OnlineClient.StorageConnected += _ =>
        {
            // The event's argument is ignored. Only the panel switch matters here.
            RegisterCont.Alpha         = 0;
            CaptchaContainer.Alpha     = 0;
            LoggedIn.Alpha             = 1;
            AccountCreated.Alpha       = 0;
        };
        OnlineClient.Disconnected += () =>
        {
            // A disconnect always brings back the empty entry form, whatever step the user was on,
            // including the account-created notice.
            RegisterCont.Alpha         = 1;
            CaptchaContainer.Alpha     = 0;
            LoggedIn.Alpha             = 0;
            AccountCreated.Alpha       = 0;
        };

        // Tab cycles through the fields, the terms toggle and the register button, then back to
        // the username.
        UsernameTextBox.NextTab     = MailTextBox;
        // The tab chain skips the captcha box and continue button, which lie on a separate panel.
        MailTextBox.NextTab         = PasswordTextBox;
        PasswordTextBox.NextTab     = PwConfirmTextBox;
        PwConfirmTextBox.NextTab    = AcceptTerms;
        AcceptTerms.NextTab         = _registerButton;
        _registerButton.NextTab     = UsernameTextBox;
    }

    /// <summary>
    /// Called with true on focus and false on blur.
    /// </summary>
    private void OnPasswordTextBoxFocus(bool b)
    {
        // Apparently, I need to update these.
        OnPasswordTextChange();
        // The fade times match the confirmation panel's: 100 ms in and 300 ms out.
        PasswordChecklist.FadeTo(b ? 1 : 0, b ? 100 : 300, Easing.Out);
    }

    /// <summary>
    /// Also called from the focus handler. Each rule's text returned by ValidatePassword picks its
    /// row through PasswordTests.
    /// </summary>
    private void OnPasswordTextChange()
    {
        // Every rule is re-evaluated on each keystroke and its icon and colour set to pass or
        // fail.
        foreach (var (s, isValid) in PasswordUtils.ValidatePassword(PasswordTextBox.Text))
        {
            var (spriteIcon, container) = PasswordTests[s];
            // A passing rule gets a check icon and the Tertiary colour. A failing rule goes back
            // to the cross and red, so a rule can flip both ways while typing.
            spriteIcon.Icon = isValid ? FontAwesome.Regular.CheckCircle : FontAwesome.Regular.TimesCircle;
            container.Colour = isValid ? GameColors.Tertiary : Colour4.Red;
        }
    }
    
    /// <summary>
    /// The password is read when this method starts, which in practice is right after validation,
    /// before Submit clears the box.
    /// </summary>
    private async Task GetPwnedPassword()
    {
        if (await PasswordUtils.IsPasswordPwned(PasswordTextBox.Text))
        {
            // The breach check finishes on a thread-pool thread, so the overlay call is scheduled
            // back onto the update thread.
            Schedule(delegate
            {
                // The message uses the Secondary colour and a value of 5000, which is passed on to
                // ShowMessage.
                Overlays.ShowMessage(PelmerelNetworkStrings.PasswordPwnedAlert, GameColors.Secondary, 5000, null, NotificationSource.Network, true);
            });
        }
    }

    /// <summary>
    /// Kept as a field, unlike Submit's local request, so the captcha callback can read the
    /// response of the request it belongs to.
    /// </summary>
    private DeltaWebRequest captchaRequest = null!;

    private UIButton _captchaButton  = null!;
    private UIButton _registerButton = null!;
    private Container confirmChecks = null!;

    private void GetCaptcha()
    {
        // The checks run in a fixed order: empty fields, password match, password rules, then
        // e-mail format. The first failure shows its message, re-enables the register button and
        // stops.
        if (new BasicTextBox[] {UsernameTextBox, PasswordTextBox, MailTextBox, PwConfirmTextBox}.Any(s => string.IsNullOrEmpty(s.Text)))
        {
            // The border goes red with every failure. After the first failure the message box
            // stays visible and only its text changes.
            MessageResponseContainer.FadeIn(200);
            MessageResponseContainer.BorderColour = Colour4.Red;
            MessageResponse.Text   = RegisterFormStrings.FillAllFields;
            _registerButton.HandleInput = true;
            _registerButton.Alpha       = 1;
            return;
        }
        // Because the mismatch branch below clears both boxes, a retry without retyping stops at
        // the empty-field check before it reaches this one.
        if (!PasswordsMatch)
        {
            MessageResponseContainer.FadeIn(200);
            MessageResponseContainer.BorderColour = Colour4.Red;
            MessageResponse.Text   = PelmerelNetworkStrings.PasswordDoNotMatch;
            // The red borders set here are not reset anywhere in this class once the passwords are
            // fixed.
            PasswordTextBox.BorderColour          = Colour4.Red;
            PasswordTextBox.BorderThickness       = 3;
            PwConfirmTextBox.BorderColour         = Colour4.Red;
            PwConfirmTextBox.BorderThickness      = 3;
            _registerButton.HandleInput           = true;
            _registerButton.Alpha                 = 1;
            // After a mismatch both password boxes are cleared, so the player has to type both
            // again.
            PasswordTextBox.Text                  = string.Empty;
            PwConfirmTextBox.Text                 = string.Empty;
            return;
            
        }
        // Every rule in ValidatePassword must pass. The checklist the user saw while typing shows
        // which ones fail.
        if (!IsPasswordValid)
        {
            MessageResponseContainer.FadeIn(200);
            MessageResponseContainer.BorderColour = Colour4.Red;
            MessageResponse.Text   = PelmerelNetworkStrings.PasswordDoesNotFitRequirements;
            PasswordTextBox.BorderColour          = Colour4.Red;
            PasswordTextBox.BorderThickness       = 3;
            _registerButton.HandleInput           = true;
            _registerButton.Alpha                 = 1;
            // A password that breaks the rules also clears both boxes, including the confirmation.
            PasswordTextBox.Text                  = string.Empty;
            PwConfirmTextBox.Text                 = string.Empty;
            return;
        }

        // The breached-password lookup runs in the background and only shows a warning. It does
        // not block or delay registration, and it starts before the e-mail check, so it can fire
        // even when that check then fails.
        _ = Task.Run(async () => await GetPwnedPassword());

        // All four fields are known to be non-empty at this point, so the MailAddress constructor
        // cannot get empty text.
        try
        {
            // The MailAddress constructor is used only for its FormatException on a malformed
            // address. The parsed value is thrown away.
            _ = new System.Net.Mail.MailAddress(MailTextBox.Text);   
        }
        catch (FormatException)
        {
            // The e-mail border stays red after this, just like the password borders.
            MessageResponseContainer.FadeIn(200);
            MessageResponseContainer.BorderColour = Colour4.Red;
            MessageResponse.Text   = PelmerelNetworkStrings.InvalidMail;
            MailTextBox.BorderColour              = Colour4.Red;
            MailTextBox.BorderThickness           = 3;
            _registerButton.HandleInput           = true;
            _registerButton.Alpha                 = 1;
            
            return;
        }
        
        
        // The request is kept in a field so the callback can read its response. Each call replaces
        // the previous request.
        captchaRequest                   = new DeltaWebRequest(HttpMethod.Get, ApiUris.Captcha);
        // The captcha panel is shown before the response arrives. The failure branches below
        // switch the panels back.
        RegisterCont.FadeOut(200);
        // Hiding RegisterCont also hides its message box, so an older error disappears while the
        // captcha loads.
        CaptchaContainer.FadeIn(200);
        // The callback runs on this drawable's Scheduler, so it can change drawables directly.
        captchaRequest.PerformDelegate(delegate
        {
            // The null-conditional makes a missing response compare as null, which is not OK. It
            // then fails the 429 test too and falls through to the unreachable message.
            if (captchaRequest.Response?.StatusCode != HttpStatusCode.OK)
            {
                // A 429 gets its own message. No response at all and every other non-OK status
                // are reported as the server being unreachable.
                if (captchaRequest.Response?.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    // Both failure branches differ only in their text. Each brings the entry form
                    // and its message back and re-enables the register button.
                    MessageResponseContainer.BorderColour = Colour4.Red;
                    MessageResponse.Text = RegisterFormStrings.TooManyCaptchas;
                    CaptchaContainer.FadeOut(200);
                    RegisterCont.FadeIn(200);
                    _registerButton.HandleInput = true;
                    _registerButton.Alpha = 1;
                    MessageResponseContainer.FadeIn(200);
                    return;
                }
                MessageResponseContainer.BorderColour = Colour4.Red;
                MessageResponse.Text                  = ServerStrings.ServerUnreachable;
                CaptchaContainer.FadeOut(200);
                RegisterCont.FadeIn(200);
                _registerButton.HandleInput = true;
                _registerButton.Alpha       = 1;
                MessageResponseContainer.FadeIn(200);
                return;
            }
            // The X-Resolver header identifies this captcha image. Submit sends it back as
            // resolver_id together with the typed answer.
            CaptchaToken   = captchaRequest.GetHeader("X-Resolver");
            // The image is decoded with the host's renderer because textures must belong to it.
            Captcha.Texture = captchaRequest.GetTexture(GameHost.Renderer);
            Captcha.FadeIn(200);
            // The continue button only becomes usable once an image has arrived.
            _captchaButton.HandleInput = true;
            _captchaButton.Alpha       = 1;
        }, Scheduler);
    }
    
    /// <summary>
    /// Runs from the captcha continue button after it has been disabled. Its callback decides which
    /// panel comes next.
    /// </summary>
    void Submit()
    {
        // Submitting is ignored while the client is live-connected, which is also when the
        // logged-in panel is shown.
        if (OnlineClient.ClientLiveConnected)
        {
            return;
        }
        
        // The payload is built before the fields are cleared below, so it still holds the typed
        // values.
        var payload = new SubmitRegisterForm
        {
            CaptchaResolverID = CaptchaToken,
            CaptchaCode = CaptchaResponse.Text,
            Email       = MailTextBox.Text,
            Username    = UsernameTextBox.Text,
            Password    = PasswordTextBox.Text
        };

        // The captcha answer and both passwords are cleared before sending, so they are empty
        // whatever the outcome. A retry needs them entered again.
        CaptchaResponse.Text = string.Empty;
        PasswordTextBox.Text = string.Empty;
        PwConfirmTextBox.Text = string.Empty;
        
        // This request is a local. The callback captures it, so each submission reads its own
        // response.
        var request = new DeltaWebRequest(HttpMethod.Post, ApiUris.Register);
        // The struct's JsonProperty names become the keys of the posted JSON body.
        request.WriteJson(payload);

        request.PerformDelegate(delegate
        {
            try
            {
                // The body is read before the status check so an error body is there to parse.
                var json = request.GetString();
                // Any status other than 200 is treated as a failure, including other 2xx codes.
                if (request.Response.StatusCode != HttpStatusCode.OK)
                {
                    // Stays empty only if parsing succeeds and no case sets it. Every case in the
                    // switch below sets it, so that does not happen.
                    LocalisableString text = string.Empty;

                    ErrorResponse? response = null;
                    bool isParsingOk = false;
                    
                    // A body that is not valid ErrorResponse JSON is reported as the server being
                    // unreachable.
                    try
                    {
                        // A body that is the JSON literal null gives a null response. The
                        // dereference after this block then throws NullReferenceException, which
                        // the outer catch reports as the server being unreachable.
                        response = JsonConvert.DeserializeObject<ErrorResponse>(json);
                        isParsingOk = true;
                    }
                    catch
                    {
                        text = ServerStrings.ServerUnreachable;
                    }

                    if (isParsingOk)
                    {
                        // Only the first error key is used. An empty error set maps to "unknown".
                        var errorKey = response!.Errors.Any() ? response.Errors.First().Key : "unknown";
                        switch (errorKey)
                        {
                            // These three keys all mean the server rejected this client build.
                            case "arguments" or "version" or "outdated":
                                text = ServerStrings.OutdatedClient;
                                break;
                            // A wrong captcha answer ends up back on the entry form. The next
                            // attempt needs the terms toggle, both passwords and a fresh captcha
                            // again.
                            case "captcha":
                                text = RegisterFormStrings.FailedCaptcha;
                                break;
                            case "unknown":
                                text = ServerStrings.ServerUnknownError;
                                break;
                            case "username_taken":
                                text = PelmerelNetworkStrings.UsernameTaken;
                                // The border marks the field that caused the error. It is not
                                // reset in this class after a later success.
                                UsernameTextBox.BorderColour     = Colour4.Red;
                                // A thickness of 5 is heavier than the 3 used by the local
                                // validation borders.
                                UsernameTextBox.BorderThickness  = 5;
                                break;
                            case "mail_taken":
                                text = PelmerelNetworkStrings.MailTaken;
                                // Marks the e-mail field as the one that caused the error.
                                MailTextBox.BorderColour         = Colour4.Red;
                                MailTextBox.BorderThickness      = 5;
                                break;
                            default:
                                text = ServerStrings.ServerUnknownError;
                                break;
                        }
                    }
                    // The shared failure tail sets the message, swaps the captcha panel back to
                    // the form and re-enables both buttons.
                    MessageResponseContainer.BorderColour = Colour4.Red;
                    MessageResponse.Text         = text;
                    CaptchaContainer.FadeOut(200);
                    RegisterCont.FadeIn(200);
                    _registerButton.HandleInput  = true;
                    _registerButton.Alpha        = 1;
                    // The captcha button is re-enabled even though its panel is now hidden.
                    // GetCaptcha sets its state again when the panel returns.
                    _captchaButton.HandleInput   = true;
                    _captchaButton.Alpha         = 1;
                    MessageResponseContainer.FadeIn(200);
                    return;
                }
                
                // On success the captcha panel is replaced by the account-created panel. The
                // register panel stays hidden.
                CaptchaContainer.FadeOut(200);
                // Only the captcha panel and the account-created panel change here. The username
                // and e-mail texts are left in their boxes.
                AccountCreated.FadeIn(200);
                _captchaButton.HandleInput  = true;
                _captchaButton.Alpha        = 1;
                // The register button is restored even though RegisterCont stays hidden, so it is
                // ready if a disconnect brings the form back.
                _registerButton.HandleInput = true;
                _registerButton.Alpha       = 1;

            }
            catch (NullReferenceException)
            {
                // A NullReferenceException from anywhere in the callback lands here, such as a
                // null deserialised body or a missing Response when its status is read. It gets
                // the same recovery as other failures.
                MessageResponseContainer.BorderColour = Colour4.Red;
                MessageResponse.Text         = ServerStrings.ServerUnreachable;
                CaptchaContainer.FadeOut(200);
                _captchaButton.HandleInput   = true;
                _captchaButton.Alpha         = 1;
                RegisterCont.FadeIn(200);
                _registerButton.HandleInput  = true;
                _registerButton.Alpha        = 1;
                MessageResponseContainer.FadeIn(200);
            }
            
        }, Scheduler);
    }
    
    /// <summary>
    /// The JSON property names are the field names the register endpoint reads.
    /// </summary>
    public readonly struct SubmitRegisterForm
    {
        /// <summary>
        /// Carries the X-Resolver token stored in CaptchaToken.
        /// </summary>
        [JsonProperty("resolver_id")]
        public required string CaptchaResolverID { get; init; }
        
        /// <summary>
        /// Carries the answer the user typed into CaptchaResponse.
        /// </summary>
        [JsonProperty("resolver_code")]
        public required string CaptchaCode { get; init; }

        [JsonProperty("email")] 
        public required string Email { get; init; }
        
        [JsonProperty("username")]
        public required string Username { get; init; }
        
        /// <summary>
        /// The password is taken from PasswordTextBox only. The confirmation box has already been
        /// checked against it in GetCaptcha.
        /// </summary>
        [JsonProperty("password")]
        public required string Password { get; init; }
    } 
}
