/*
 * Draws a keyframed colour as three lines, one each for red, green and blue, using the same
 * time-to-x mapping and 3-pixel sampling as the float graph. UpdatePath clears all three lines,
 * sorts Keyframes, then walks the samples while moving one index forward through the keyframes,
 * computing a colour per sample and a y per channel from its 0..1 component. Keyframe positions
 * are inserted into all three lists as exact points between samples, and each list is handed to
 * its line at the end. Load must run before UpdatePath or ClearPath, since both use the three
 * paths it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Lines;
using Path = osu.Framework.Graphics.Lines.Path;
using osuTK.Graphics;
using MathF = System.MathF;

namespace NorlaRix.Game.UI.Elements.Editor.Design.Components.Compose.Timeline
{
    public partial class DesignElementTimelineGraphColour : Container, IDesignElementTimelineGraph
    {
        private Path _pathR = null!;
        private Path _pathG = null!;
        private Path _pathB = null!;
        private readonly List<osuTK.Vector2> _controlPointsR = [];
        private readonly List<osuTK.Vector2> _controlPointsG = [];
        private readonly List<osuTK.Vector2> _controlPointsB = [];
        /// <summary>
        /// One set shared by all three channels, so a keyframe point goes into all three lists or
        /// into none.
        /// </summary>
        private readonly HashSet<int> _keyframeXCache = [];

        public List<DesignKeyframe> Keyframes { get; set; } = [];
        public float StartTime { get; set; }
        public float EndTime { get; set; } = 1f;

        [BackgroundDependencyLoader]
        private void Load()
        {
            // Additive blending adds the colours where lines overlap, so where red, green and blue
            // coincide the line shows white.
            AddInternal(_pathR = new Path
            {
                PathRadius = 1f,
                Colour = Colour4.Red,
                Blending = BlendingParameters.Additive,
                Y = -1f
            });

            AddInternal(_pathG = new Path
            {
                PathRadius = 1f,
                Colour = new Colour4(0, 255, 0, 255),
                Blending = BlendingParameters.Additive,
                Y = -1f
            });

            AddInternal(_pathB = new Path
            {
                PathRadius = 1f,
                Colour = Colour4.Blue,
                Blending = BlendingParameters.Additive,
                Y = -1f
            });
        }

        public void UpdatePath(double maxValue, double minValue)
        {
            _pathR.ClearVertices();
            _pathG.ClearVertices();
            _pathB.ClearVertices();
            _controlPointsR.Clear();
            _controlPointsG.Clear();
            _controlPointsB.Clear();
            _keyframeXCache.Clear();

            if (Keyframes.Count == 0 || EndTime <= StartTime || DrawWidth <= 0)
            {
                return;
            }

            // Sorts the caller's list in place; the forward walk and the keyframe insertion below
            // rely on ascending AudioTime.
            Keyframes.Sort((a, b) => a.AudioTime.CompareTo(b.AudioTime));

            const float sampleStep = 3f;
            int numSamples = (int)(DrawWidth / sampleStep);
            float lastYR = float.NaN;
            float lastYG = float.NaN;
            float lastYB = float.NaN;
            DesignKeyframe? prevKeyframe = null;
            DesignKeyframe? nextKeyframe = null;
            int keyframeIndex = 0;
            double timeRange = EndTime - StartTime;

            for (int i = 0; i <= numSamples; i++)
            {
                float xPixel = i * sampleStep;
                double t = StartTime + (xPixel / DrawWidth) * timeRange;

                // Keyframes before StartTime are skipped by the range check, and later ones sit at
                // or after the previous sample's time, so inserted points keep every list ordered
                // by x.
                while (keyframeIndex < Keyframes.Count && Keyframes[keyframeIndex].AudioTime < t)
                {
                    prevKeyframe = Keyframes[keyframeIndex];
                    if (prevKeyframe.Value is Colour4 keyVal)
                    {
                        if (prevKeyframe.AudioTime >= StartTime && prevKeyframe.AudioTime <= EndTime)
                        {
                            float keyX = (float)((prevKeyframe.AudioTime - StartTime) / timeRange) * DrawWidth;
                            int keyXInt = (int)keyX;
                            if (_keyframeXCache.Add(keyXInt))
                            {
                                // Keyframe points use the full height: a component of 1 lands at y
                                // 0 and a component of 0 at DrawHeight.
                                _controlPointsR.Add(new osuTK.Vector2(keyX, DrawHeight - keyVal.R * DrawHeight));
                                _controlPointsG.Add(new osuTK.Vector2(keyX, DrawHeight - keyVal.G * DrawHeight));
                                _controlPointsB.Add(new osuTK.Vector2(keyX, DrawHeight - keyVal.B * DrawHeight));
                            }
                        }
                    }
                    keyframeIndex++;
                }

                nextKeyframe = keyframeIndex < Keyframes.Count ? Keyframes[keyframeIndex] : null;
                // Before the first keyframe, or when the previous one holds no Colour4, the sample
                // is black; between two colour keyframes it is interpolated with the later
                // keyframe's easing; otherwise it holds the previous keyframe's colour.
                var currentColour = Colour4.Black;
                if (prevKeyframe != null && nextKeyframe != null && prevKeyframe.Value is Colour4 prevColour && nextKeyframe.Value is Colour4 nextColour)
                {
                    currentColour = MathUtils.CalculateLerp(prevKeyframe.AudioTime, nextKeyframe.AudioTime, t, prevColour, nextColour, nextKeyframe.Easing);
                }
                else if (prevKeyframe?.Value is Colour4 val)
                {
                    currentColour = val;
                }

                // Sample points leave room for the line's thickness: with DrawHeight 50 and radius
                // 1, a component of 1 gives y 2 and 0 gives y 50.
                float yPixelR = DrawHeight - currentColour.R * (DrawHeight - _pathR.PathRadius * 2);
                // The first and last samples always pass this test, so each channel line reaches
                // both edges.
                if (MathF.Abs(yPixelR - lastYR) >= 0.001f || i == 0 || i == numSamples)
                {
                    _controlPointsR.Add(new osuTK.Vector2(xPixel, yPixelR));
                    lastYR = currentColour.R;
                }

                float yPixelG = DrawHeight - currentColour.G * (DrawHeight - _pathG.PathRadius * 2);
                if (MathF.Abs(yPixelG - lastYG) >= 0.001f || i == 0 || i == numSamples)
                {
                    _controlPointsG.Add(new osuTK.Vector2(xPixel, yPixelG));
                    lastYG = currentColour.G;
                }

                float yPixelB = DrawHeight - currentColour.B * (DrawHeight - _pathB.PathRadius * 2);
                if (MathF.Abs(yPixelB - lastYB) >= 0.001f || i == 0 || i == numSamples)
                {
                    _controlPointsB.Add(new osuTK.Vector2(xPixel, yPixelB));
                    lastYB = currentColour.B;
                }
            }

            _pathR.Vertices = _controlPointsR;
            _pathG.Vertices = _controlPointsG;
            _pathB.Vertices = _controlPointsB;
        }

        /// <summary>
        /// Interpolates between the first adjacent pair whose times bracket the given time and
        /// which both hold floats, using the later keyframe's easing; the loop assumes the list is
        /// sorted. Failing that it takes the keyframe nearest in time, and returns 0 when that one
        /// holds no float or the list is empty.
        /// </summary>
        private float GetValueAtTime(double time, List<DesignKeyframe> sortedKeyframes)
        {
            for (int i = 0; i < sortedKeyframes.Count - 1; i++)
            {
                var kf1 = sortedKeyframes[i];
                var kf2 = sortedKeyframes[i + 1];
                if (kf1.AudioTime <= time && kf2.AudioTime >= time)
                {
                    if (kf1.Value is float val1 && kf2.Value is float val2)
                    {
                        return MathUtils.CalculateLerp(kf1.AudioTime, kf2.AudioTime, time, val1, val2, kf2.Easing);
                    }
                }
            }
            return sortedKeyframes.MinBy(k => Math.Abs(k.AudioTime - time))?.Value is float val ? val : 0f;
        }

        /// <summary>
        /// Empties only the drawn lines; the point lists stay until the next UpdatePath clears and
        /// rebuilds them.
        /// </summary>
        public void ClearPath()
        {
            _pathR.ClearVertices();
            _pathG.ClearVertices();
            _pathB.ClearVertices();
        }
    }
}
