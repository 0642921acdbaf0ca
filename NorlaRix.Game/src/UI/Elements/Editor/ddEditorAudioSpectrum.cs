/*
 * Shows the current map's audio waveform as a vertical strip that scrolls with playback, inside a
 * rounded panel on the editor's left side. The constructor builds the panel, a masked inner area
 * holding the rotated TimeLine container, and a horizontal bar across the centre. It adds the
 * WaveformGraph to TimeLine once, then calls Reload to add the marker boxes and the editor's time
 * bars. Each frame, Update shifts TimeLine so the current playback position sits under the centre
 * bar.
 */
using NorlaRix.Game.Constants;
using NorlaRix.Game.UI.Elements.TaskBar;
using osu.Framework.Audio.Track;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Audio;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osuTK.Graphics;
using System.IO;

namespace NorlaRix.Game.UI.Elements.Editor;

public partial class ddEditorAudioSpectrum : Container
{
    Screens.Editor editor;
    public Container TimeLine;

    public Waveform Waves;

    public ddEditorAudioSpectrum(Screens.Editor editor)
    {
        this.editor = editor;
        Width = 325;
        Height = 800;
        Anchor = Anchor.TopLeft;
        Origin = Anchor.TopLeft;
        X = 25;
        Y = 40;
        Masking = true;
        CornerRadius = 10;
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.Both,
            Colour = GameColors.Foreground1,
            Depth = 1
        });
        AddInternal(new Container
        {
            Masking = true,
            Width = 250,
            Height = 750,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Depth = 0,
            CornerRadius = 10,
        }.Apply(x =>
        {
            x.Add(new Box
            {
                RelativeSizeAxes = Axes.Both,
                Colour = GameColors.Background,
                Depth = 1,
            });
            // Width is the track length divided by the editor's zoom. Rotating by 90 degrees
            // around the CentreLeft origin makes that length run downward from the panel's centre,
            // so the start of the track begins at the centre bar.
            x.Add(TimeLine = new Container()
            {
                Width = (float)(editor.CurrentMap.Set.Track.Length / editor.Zoom),
                Anchor = Anchor.Centre,
                Origin = Anchor.CentreLeft,
                Rotation = 90,
                Height = 250,
            });
        }));
        // Marks the playback position: Update keeps the current time aligned with this centre
        // line.
        AddInternal(new BlockingBox
        {
            RelativeSizeAxes = Axes.X,
            Height = 3,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            Colour = GameColors.Secondary,
            Masking = true,
            CornerRadius = 1.5f,
            Width = .95f
        });
        // Reads the audio file named by the set, resolved against the set's folder, into the
        // Waveform that the graph below draws.
        Waves = new Waveform(File.OpenRead(Path.Combine(editor.CurrentMap.Set.SetPath, editor.CurrentMap.Set.AudioFile)));
        TimeLine.Add(new WaveformGraph()
        {
            Alpha = 1,
            X = -9,
            RelativeSizeAxes = Axes.Both,
            Anchor = Anchor.Centre,
            Origin = Anchor.Centre,
            BaseColour = GameColors.Primary,
            LowColour = GameColors.PrimarySubtle,
            MidColour = GameColors.Primary,
            HighColour = GameColors.PrimaryIntense,
            Waveform = Waves,
            Depth = 0,
        });
        // Adds the markers only after the graph exists. Reload keeps the graph and rebuilds
        // everything else.
        Reload();
    }

    public void Reload()
    {
        // Removes and disposes every TimeLine child except the WaveformGraph, so repeated calls do
        // not pile up markers.
        TimeLine.RemoveAll(s => !(s is WaveformGraph), true);
        TimeLine.Add(new Box()
        {
            RelativeSizeAxes = Axes.X,
            Height = 5,
            Alpha = 0.5f,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Depth = 1
        });
        // The red box sits at TimeLine's CentreLeft, which is the start of the track.
        TimeLine.Add(new Box()
        {
            RelativeSizeAxes = Axes.Y,
            Height = 5,
            Alpha = 0.5f,
            Anchor = Anchor.CentreLeft,
            Origin = Anchor.CentreLeft,
            Colour = Colour4.Red
        });
        editor.AddTimeBarsToContainer(TimeLine, 1, 2, 1);
    }

    protected override void Update()
    {
        // Scrolls by the played fraction of the scaled length. For example, a length of 120000 at
        // zoom 100 gives 1200. At CurrentTime 30000 the fraction is 0.25, so Y becomes -300.
        TimeLine.Y = 0 - ((float)(editor.CurrentMap.Set.Track.Length / editor.Zoom) * (float)(editor.CurrentMap.Set.Track.CurrentTime / editor.CurrentMap.Set.Track.Length));
        base.Update();
    }
}
