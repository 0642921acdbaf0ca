/*
 * Draws the editor's right-hand panel, which shows the tempo at the current playback time above a
 * metronome display and a MetronomeArea. The constructor lays out the background, a rounded box
 * behind the BPM text, the text itself, the MetronomeSprite and the MetronomeArea, passing the
 * editor to the last two. The area also receives this panel. Update rewrites the text every frame
 * from the editor's BPM at AudioManager.AudioTime, or shows "-" when ShowBpm is false.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Map;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Input;
using osu.Framework.Input.Bindings;
using osu.Framework.Input.Events;
using osu.Framework.Threading;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;

namespace NorlaRix.Game.UI.Elements.Editor;

public partial class ddEditorMetronome : Container
{
    Screens.Editor editor;
    SpriteText bpmText;

    /// <summary>
    /// Read by Update every frame, so changing it takes effect on the next frame without further
    /// calls.
    /// </summary>
    public bool ShowBpm = true;
    public ddEditorMetronome(Screens.Editor editor)
    {
        this.editor = editor;
        Width = 325;
        Height = 800;
        Anchor = Anchor.TopRight;
        Origin = Anchor.TopRight;
        X = -25;
        Y = 40;
        Masking = true;
        CornerRadius = 10;
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1,
            Depth = 1
        });
        AddInternal(new BlockingBox
        {
            Masking = true,
            Colour = GameColors.Background,
            Width = 200,
            Height = 100,
            Anchor = Anchor.TopCentre,
            Origin = Anchor.TopCentre,
            Depth = 0,
            Y = 50,
            CornerRadius = 10,
        });
        // With a Centre origin at Y 100, the text is centred in the box above, which starts at Y
        // 50 and is 100 high.
        AddInternal(bpmText =new SpriteText()
        {
            Text = "",
            Colour = GameColors.PrimarySubtle,
            Font = new("Varela", 70),
            Anchor = Anchor.TopCentre,
            Origin = Anchor.Centre,
            Y = 100
        });
        AddInternal(new MetronomeSprite(editor)
        {
            Anchor = Anchor.Centre,
            Y = -50,
            Origin = Anchor.Centre,
        });
        // Gets this panel as well as the editor, so it can reach the panel's public state such as
        // ShowBpm.
        AddInternal(new MetronomeArea(editor, this)
        {
            Anchor = Anchor.BottomCentre,
            Origin = Anchor.BottomCentre,
            Y = -20,
        });
    }

    protected override void Update()
    {
        // Skips the frame if the text has not been created yet.
        if (bpmText == null) return;
        if (ShowBpm) bpmText.Text = editor.GetBPMAt(AudioManager.AudioTime).ToString();
        else bpmText.Text = "-";
        base.Update();
    }
}
