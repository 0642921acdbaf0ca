/*
 * Draws a keyframed float value as one white line, mapping StartTime..EndTime onto the width and
 * the value between the given minimum and maximum onto the height. UpdatePath rebuilds the whole
 * line each call by sorting Keyframes and sampling every 3 pixels while one index moves forward
 * through them, with MathUtils.ComputeYPixel giving each sample's y. Load must run first, since
 * UpdatePath and ClearPath use the path it creates.
 */
using System.Collections.Generic;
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
    public partial class DesignElementTimelineGraph : Container, IDesignElementTimelineGraph
    {
        private Path _path = null!;
        private readonly List<osuTK.Vector2> _controlPoints = [];
        /// <summary>
        /// Truncated x pixels that already got a keyframe point in the current rebuild, so a second
        /// keyframe in the same pixel adds none.
        /// </summary>
        private readonly HashSet<int> _keyframeXCache = [];

        public List<DesignKeyframe> Keyframes { get; set; } = [];
        public float StartTime { get; set; }
        public float EndTime { get; set; } = 1f;

        [BackgroundDependencyLoader]
        private void Load()
        {
            AddInternal(_path = new Path
            {
                PathRadius = 1f,
                Colour = Colour4.White,
                Y = -1f
            });
        }

        public void UpdatePath(double maxValue, double minValue)
        {
            _path.ClearVertices();
            _controlPoints.Clear();
            _keyframeXCache.Clear();

            if (Keyframes.Count == 0 || EndTime <= StartTime || DrawWidth <= 0)
            {
                return;
            }

            // Sorts the assigned list in place, so the caller's list is reordered; the single
            // forward walk below needs this order.
            Keyframes.Sort((a, b) => a.AudioTime.CompareTo(b.AudioTime));

            const float sampleStep = 3f;
            // Example: DrawWidth 300 gives 100 steps, so 101 samples at x 0, 3, ..., 300; with
            // times 0 to 10, x 150 samples t 5.
            int numSamples = (int)(DrawWidth / sampleStep);
            float lastY = float.NaN;
            DesignKeyframe? prevKeyframe = null;
            DesignKeyframe? nextKeyframe = null;
            int keyframeIndex = 0;
            double timeRange = EndTime - StartTime;

            for (int i = 0; i <= numSamples; i++)
            {
                float xPixel = i * sampleStep;
                double t = StartTime + (xPixel / DrawWidth) * timeRange;

                // Each keyframe consumed here is at or after the previous sample's time, so its
                // exact x lands between two samples and the vertices stay ordered by x.
                while (keyframeIndex < Keyframes.Count && Keyframes[keyframeIndex].AudioTime < t)
                {
                    prevKeyframe = Keyframes[keyframeIndex];
                    if (prevKeyframe.Value is float keyVal)
                    {
                        if (prevKeyframe.AudioTime >= StartTime && prevKeyframe.AudioTime <= EndTime)
                        {
                            float keyX = (float)((prevKeyframe.AudioTime - StartTime) / timeRange) * DrawWidth;
                            int keyXInt = (int)keyX;
                            if (_keyframeXCache.Add(keyXInt))
                            {
                                // Equal bounds put the point at mid-height. Example: min 0, max
                                // 10, value 2.5 gives 0.25, so keyY is 0.75 of DrawHeight because
                                // y grows downward.
                                float keyNormalized = maxValue - minValue == 0 ? 0.5f : (float)((keyVal - minValue) / (maxValue - minValue));
                                float keyY = DrawHeight - keyNormalized * DrawHeight;
                                _controlPoints.Add(new osuTK.Vector2(keyX, keyY));
                            }
                        }
                    }
                    keyframeIndex++;
                }

                nextKeyframe = keyframeIndex < Keyframes.Count ? Keyframes[keyframeIndex] : null;
                float yPixel = MathUtils.ComputeYPixel(t, prevKeyframe, nextKeyframe, minValue, maxValue, DrawHeight, _path.PathRadius);

                // Drops samples within 0.001 of the last kept y, but always keeps the first and
                // last so the line spans the width.
                if (!(MathF.Abs(yPixel - lastY) < 0.001f) || i == 0 || i == numSamples)
                {
                    _controlPoints.Add(new osuTK.Vector2(xPixel, yPixel));
                    lastY = yPixel;
                }
            }

            _path.Vertices = _controlPoints;
        }

        public void ClearPath()
        {
            _path.ClearVertices();
        }
    }
}
