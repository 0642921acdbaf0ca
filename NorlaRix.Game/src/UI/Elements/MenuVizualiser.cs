/*
 * Draws an audio visualiser as horizontal bars stacked down the element's height. The bars are fed
 * by summed frequency amplitudes from the current track and from a static list of extra sources. A
 * repeating task every 50 ms sums the sources into a scratch buffer and raises the held peaks.
 * Update then lowers those peaks every frame and invalidates the draw node. The draw node
 * snapshots the peaks in ApplyState and draws 197 bars: the first 98 read peaks 0 to 97 and the
 * remaining 99 read peaks 98 back down to 0, drawn in four additive layers of growing length.
 */
using System;
using System.Collections.Generic;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Managers;
using osu.Framework.Allocation;
using osu.Framework.Audio;
using osu.Framework.Extensions.Color4Extensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Rendering.Vertices;
using osu.Framework.Graphics.Shaders;
using osu.Framework.Graphics.Textures;
using osu.Framework.Layout;
using osu.Framework.Utils;
using osuTK;
using osuTK.Graphics;
using AudioManager = NorlaRix.Game.Managers.AudioManager;

namespace NorlaRix.Game.UI.Elements
{
    public class MenuVizualiser : Drawable
    {
        /// <summary>
        /// Full bar length in local units at amplitude 1, before the layer factor; a peak of 0.2 on
        /// layer 3 gives 700 × 0.2 × 0.75 = 105.
        /// </summary>
        private const float BAR_LENGTH = 700;
        /// <summary>
        /// Number of bars down the height; each is NodeHeight / 197 thick, so a 394-unit-tall
        /// visualiser gives 2-unit bars.
        /// </summary>
        private const int BAR_COUNT = 197;
        /// <summary>
        /// Pass n scales bar length by 0.25·n, so the passes are 0, 0.25, 0.5 and 0.75 of full
        /// length, and under additive blending they overlap brightest near the base.
        /// </summary>
        private const float LAYER_COUNT = 4;

        /// <summary>
        /// Held peak per band, raised by UpdateAmplitudes and lowered by Update; only entries 0 to
        /// 98 are ever raised, and the draw node reads only those.
        /// </summary>
        private readonly float[] _frequencyAmplitudes = new float[256];
        /// <summary>
        /// Scratch sum of all sources for one scheduled run, zeroed at its start; with 256 entries,
        /// any longer source spectrum is cut off.
        /// </summary>
        private readonly float[] _temporalAmplitudes = new float[256];

        private const float DECAY_PER_MILISECOND = 0.0045f;
        private const float TIME_BETWEEN_UPDATES = 50;

        /// <summary>
        /// DrawHeight captured each Update so the draw node can size its bars from it.
        /// </summary>
        public float NodeHeight { get; private set; }

        /// <summary>
        /// Static, so every visualiser shares one list, and a source added through one instance
        /// feeds all of them.
        /// </summary>
        internal static List<IHasAmplitudes> _amplitudeSources = new List<IHasAmplitudes>();

        [Resolved]
        private AudioManager AudioManager { get; set; }

        [Resolved]
        private MapManager MapManager { get; set; }

        public MenuVizualiser()
        {
            Blending = BlendingParameters.Additive;
        }

        /// <summary>
        /// An already registered source is ignored, so no source is summed twice in one update.
        /// </summary>
        public void AddAmplitudeSource(IHasAmplitudes amplitudeSource)
        {
            if (_amplitudeSources.Contains(amplitudeSource))
            {
                return;
            }

            _amplitudeSources.Add(amplitudeSource);
        }

        public void RemoveAmplitudeSource(IHasAmplitudes amplitudeSource)
        {
            if (_amplitudeSources.Contains(amplitudeSource))
            {
                _amplitudeSources.Remove(amplitudeSource);
            }
        }

        /// <summary>
        /// Rotation applied when reading the scratch buffer into the peaks, kept within 0 to
        /// BAR_COUNT - 1.
        /// </summary>
        private int _indexOffset = 0;

        private IShader _shader;
        private Texture _texture;

        /// <summary>
        /// The white pixel texture means bar colour comes only from the vertex colours.
        /// </summary>
        [BackgroundDependencyLoader]
        private void Load(IRenderer renderer, ShaderManager shaders)
        {
            _texture = renderer.WhitePixel;
            _shader = shaders.Load("Texture2D", "Texture");
        }

        /// <summary>
        /// Runs every 50 ms: rebuilds the summed spectrum, then raises each of the first 99 peaks
        /// only where the new value is higher, so peaks jump up at once and fall only through the
        /// decay in Update.
        /// </summary>
        private void UpdateAmplitudes()
        {
            for (int i = 0; i < _temporalAmplitudes.Length; i++)
            {
                _temporalAmplitudes[i] = 0;
            }

            // The track counts only while a map set is current; extra sources are added either
            // way.
            if (MapManager.CurrentSet != null && AudioManager.CurrentTrack != null)
            {
                AddAmplitudesFromSource(AudioManager.CurrentTrack);
            }

            foreach (var amplitudeSource in _amplitudeSources)
                AddAmplitudesFromSource(amplitudeSource);

            for (int i = 0; i < 99; i++)
            {
                // The index wraps over 0..196, which always stays inside the 256-entry buffer;
                // with an offset of 0 it reads index i directly.
                float currentAmplitude = _temporalAmplitudes[(i + _indexOffset) % BAR_COUNT];
                if (currentAmplitude > _frequencyAmplitudes[i])
                {
                    _frequencyAmplitudes[i] = currentAmplitude;
                }
            }

            _indexOffset %= BAR_COUNT;
        }

        protected override void LoadComplete()
        {
            base.LoadComplete();
            // Repeats with catch-up disabled, so after a stall the missed samplings are dropped
            // rather than run back-to-back.
            Scheduler.AddDelayed(UpdateAmplitudes, TIME_BETWEEN_UPDATES, true).PerformRepeatCatchUpExecutions =
                false;
        }

        protected override void Update()
        {
            base.Update();
            // Time.Elapsed is milliseconds since the previous frame.
            float timeSinceLastFrame = (float)Time.Elapsed;
            var decay = timeSinceLastFrame * DECAY_PER_MILISECOND;

            NodeHeight = DrawHeight;

            for (int i = 0; i < BAR_COUNT; i++)
            {
                // Decay is proportional to the peak plus 0.03, so high peaks fall fast and small
                // ones still reach zero. At a 16 ms frame the decay is 0.072, and a peak of 0.5
                // drops by 0.072 × 0.53 ≈ 0.038 to about 0.462. A long frame can overshoot below
                // zero, hence the clamp.
                _frequencyAmplitudes[i] -= decay * (_frequencyAmplitudes[i] + 0.03f);
                if (_frequencyAmplitudes[i] < 0)
                {
                    _frequencyAmplitudes[i] = 0;
                }
            }

            // Peaks change every frame, so the draw node is refreshed every frame to take a new
            // snapshot.
            Invalidate(Invalidation.DrawNode);
        }

        protected override DrawNode CreateDrawNode()
            => new VisualisationDrawNode(this, AudioManager);

        /// <summary>
        /// Adds source values band by band into the scratch buffer; bands past index 255 are
        /// dropped.
        /// </summary>
        private void AddAmplitudesFromSource(IHasAmplitudes source)
        {
            var amplitudes = source.CurrentAmplitudes.FrequencyAmplitudes.Span;
            for (int i = 0; i < amplitudes.Length; i++)
            {
                if (i >= _temporalAmplitudes.Length)
                    break;
                _temporalAmplitudes[i] += amplitudes[i];
            }
        }

        private class VisualisationDrawNode : DrawNode
        {
            private static readonly Color4 _transparentWhite = Color4.White.Opacity(0.2f);

            /// <summary>
            /// Narrows the base Source to this visualiser so its private fields and NodeHeight can
            /// be read.
            /// </summary>
            protected new MenuVizualiser Source => (MenuVizualiser)base.Source;
            private readonly float[] _audioData;
            private readonly AudioManager _audioManager;

            private IShader _shader;
            private Texture _texture;

            public VisualisationDrawNode(MenuVizualiser source, AudioManager audioManager)
                : base(source)
            {
                // Own copy of the peaks, filled in ApplyState, so drawing reads a snapshot rather
                // than the array Update keeps changing.
                _audioData = new float[256];
                _audioManager = audioManager;
            }

            public override void ApplyState()
            {
                base.ApplyState();

                _shader = Source._shader;
                _texture = Source._texture;
                Source._frequencyAmplitudes.AsSpan().CopyTo(_audioData);
            }

            private IVertexBatch<TexturedVertex2D> _vertexBatch;

            protected override void Draw(IRenderer renderer)
            {
                base.Draw(renderer);

                // Created on the first draw and reused; 100 quads per buffer, with up to 10
                // buffers.
                _vertexBatch ??= renderer.CreateQuadBatch<TexturedVertex2D>(100, 10);

                _shader.Bind();

                // Inverse draw scale, divided by each bar's size below so the edge inflation is a
                // fixed screen amount whatever the bar size.
                var localInverse = DrawInfo.MatrixInverse.ExtractScale().Xy;

                var colourInfo = DrawColourInfo.Colour;
                // Outside fever, bars are white at 0.2 opacity times the drawable's colour; in
                // fever they take a left-to-right gradient between two theme colours.
                if (!_audioManager.IsFever)
                    colourInfo.ApplyChild(_transparentWhite);
                else
                {
                    colourInfo.ApplyChild(ColourInfo.GradientHorizontal(GameColors.Primary, GameColors.Tertiary));
                }

                if (_audioData != null)
                {
                    for (float layer = 0; layer < LAYER_COUNT; layer++)
                    {
                        for (int i = 0; i < BAR_COUNT - 99; i++)
                        {
                            // Alpha is 0.5 plus four times the peak, capped at 1: a peak of 0.1
                            // gives 0.9, and any peak from 0.125 up is fully opaque.
                            var barColour =
                                colourInfo.MultiplyAlpha(Math.Min((0.5f) + _audioData[i] * 4, 1));

                            // Thickness splits the height evenly over 197 bars; length is the peak
                            // times BAR_LENGTH times the layer factor.
                            var barSize = new Vector2(Source.NodeHeight / BAR_COUNT,
                                BAR_LENGTH * _audioData[i] * (0.25f * layer));
                            // Bars stack downward, each centred in its slot with a half-unit
                            // offset.
                            var barPos =
                                new Vector2(0, i * barSize.X + 0.5f + barSize.X / 2);
                            // A zero X half-size plus an X anchor offset of the bar length make
                            // the quad start at x = 0, run rightward by the length and span the
                            // bar's thickness vertically.
                            var halfbarSize = new Vector2(0 * barSize.X / 2, barSize.X / 2);
                            var anchorOffset = new Vector2(1 * barSize.Y, 0);

                            var quadL = new Quad(
                                Vector2Extensions.Transform(barPos - halfbarSize, DrawInfo.Matrix),
                                Vector2Extensions.Transform(barPos - halfbarSize + anchorOffset, DrawInfo.Matrix),
                                Vector2Extensions.Transform(barPos + halfbarSize, DrawInfo.Matrix),
                                Vector2Extensions.Transform(barPos + halfbarSize + anchorOffset, DrawInfo.Matrix)
                            );

                            renderer.DrawQuad(_texture, quadL, barColour, null,
                                vertexAction: _vertexBatch.AddAction,
                                inflationPercentage: Vector2.Divide(localInverse, barSize.Yx));
                        }

                        // Indices 98..196 read _audioData[196 - i], so they mirror the first half
                        // (i = 196 reads index 0, i = 98 reads 98).
                        for (int i = BAR_COUNT - 99; i < BAR_COUNT; i++)
                        {
                            // In fever the mirrored half starts brighter and rises more slowly:
                            // 0.7 plus twice the peak, reaching 1 at a peak of 0.15.
                            var barColour = _audioManager.IsFever
                                ? colourInfo.MultiplyAlpha(Math.Min(0.7f + _audioData[BAR_COUNT - 1 - i] * 2f, 1))
                                : colourInfo.MultiplyAlpha(Math.Min(0.5f + _audioData[BAR_COUNT - 1 - i] * 4f, 1));

                            var barSize = new Vector2(Source.NodeHeight / BAR_COUNT,
                                BAR_LENGTH * _audioData[BAR_COUNT - 1 - i] * (0.25f * layer));
                            var barPos =
                                new Vector2(0, i * barSize.X + 0.5f + barSize.X / 2);
                            var halfbarSize = new Vector2(0 * barSize.X / 2, barSize.X / 2);
                            var anchorOffset = new Vector2(1 * barSize.Y, 0);

                            var quadL = new Quad(
                                Vector2Extensions.Transform(barPos - halfbarSize, DrawInfo.Matrix),
                                Vector2Extensions.Transform(barPos - halfbarSize + anchorOffset, DrawInfo.Matrix),
                                Vector2Extensions.Transform(barPos + halfbarSize, DrawInfo.Matrix),
                                Vector2Extensions.Transform(barPos + halfbarSize + anchorOffset, DrawInfo.Matrix)
                            );

                            renderer.DrawQuad(_texture, quadL, barColour, null,
                                vertexAction: _vertexBatch.AddAction,
                                inflationPercentage: Vector2.Divide(localInverse, barSize.Yx));
                        }
                    }
                }

                _shader.Unbind();
            }

            protected override void Dispose(bool isDisposing)
            {
                base.Dispose(isDisposing);
                // Frees the batch created lazily in Draw together with the node.
                _vertexBatch?.Dispose();
            }
        }
    }
}
