using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Beatmaps.Scores;
using NorlaRix.Common.Enums;
using NorlaRix.Common.Scores;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Localisation.Strings.System;
using NorlaRix.Game.Models;
using NorlaRix.Game.Models.Online;
using NorlaRix.Game.Models.Online.Api;
using NorlaRix.Game.Models.SongSelection.Playlists;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Primitives;
using osu.Framework.Graphics.Rendering;
using osu.Framework.Graphics.Rendering.Vertices;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;
using osu.Framework.Localisation;
using osuTK;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using User = NorlaRix.Game.Models.Online.User;

namespace NorlaRix.Game.Utils;

/// <summary>
/// Extensions, both first and third party, to remove bloat in code and increase turnover
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Finds the index of an element in self with equality comparer
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> self, T elementToFind)
    {
        var i = 0;

        foreach (T element in self)
        {
            if (Equals(element, elementToFind))
                return i;

            i++;
        }

        return -1;
    }

    /// <summary>
    /// Returns whether any value in the sequence is not zero.
    /// </summary>
    public static bool ContainsNonZero(this IEnumerable<float> enumerable)
        => enumerable.Any(t => t != 0f);

    /// <summary>
    /// Returns the index of the first item in a sorted list of values before
    /// the given compare value using selector.
    /// </summary>
    /// <param name="entryList">List of values to search</param>
    /// <param name="selector">Property of T to search by using a binary search</param>
    /// <param name="compare">Value to be used to search by</param>
    /// <typeparam name="T">The type of the values in the list</typeparam>
    /// <typeparam name="TResult">The type of the values that will be compared</typeparam>
    /// <returns>The index of the nearest element before the value being looked
    /// up inside a sorted list of values with selector.</returns>
    public static int FindNearestIndexBefore<T, TResult>(this IEnumerable<T> entryList,
        Func<T, TResult> selector, TResult compare)
    {
        // The input is materialised once so the indexed probes do not re-enumerate it. The list
        // must already be sorted ascending by selector, or the result is meaningless.
        var entryListArray = entryList.ToList();
        // An empty sequence yields -1, the same value as when every key is above compare.
        if (entryListArray.Count == 0)
            return -1;
        
        int begin = 0;
        int end = entryListArray.Count - 1;
        int result = -1;

        while (begin <= end)
        {
            // Midpoint of the remaining range. For begin 0 and end 4 it is 2; if that key is below
            // compare, begin becomes 3 and the search narrows to 3..4.
            int mid = (begin + end) / 2;

            // A match (<= 0) is recorded and the search continues right, so the result is the last
            // index whose key is at or below compare, even among equal keys.
            if (Comparer<TResult>.Default.Compare(
                    selector(entryListArray[mid]),
                    compare) <= 0)
            {
                result = mid;
                begin = mid + 1;
            }
            else
                end = mid - 1;
        }

        // -1 means no element has a key at or below compare.
        return result;
    }

    /// <summary>
    /// Returns the first item in a sorted list of values before
    /// the given compare value using selector.
    /// </summary>
    /// <param name="entryList">List of values to search</param>
    /// <param name="selector">Property of T to search by using a binary search</param>
    /// <param name="compare">Value to be used to search by</param>
    /// <typeparam name="T">The type of the values in the list</typeparam>
    /// <typeparam name="TResult">The type of the values that will be compared</typeparam>
    /// <returns>The nearest element before the value being looked
    /// up inside a sorted list of values with selector.</returns>
    public static T? FindNearestBefore<T, TResult>(this IEnumerable<T> entryList,
        Func<T, TResult> selector, TResult compare)
    {
        // An array is reused as-is; any other sequence is enumerated only once here.
        var array = entryList as T[] ?? entryList.ToArray();
        var result = array.FindNearestIndexBefore(selector, compare);
        if (result != -1)
            return array.ToList()[result];
        // With no element at or below compare, this returns default(T): null for reference types,
        // which callers such as GetReplayFrame depend on.
        return default;
    }

    private static readonly ConditionalWeakTable<IRenderer, IVertexBatch<TexturedVertex2D>> _quadBatches = new();

    /// <summary>
    /// Draws the specified <see cref="Texture"/> to the screen.
    /// </summary>
    /// <param name="renderer">The renderer to draw <see cref="Texture"/> with.</param>
    /// <param name="texture">The <see cref="Texture"/> to draw.</param>
    /// <param name="vertexQuad">The <see cref="Quad"/> vertices of the <see cref="Texture"/>.</param>
    /// <param name="drawColour">The colour to apply to the drawn <see cref="Texture"/>.</param>
    /// <param name="originalShape">The original untransformed shape of the sprite.</param>
    /// <param name="textureRect">
    /// An optional texture rectangle within the texture to be drawn. If not set, the entire texture is drawn.
    /// </param>
    /// <param name="vertexAction">An optional <see cref="Action{T}"/> to perform actions on the vertices.</param>
    /// <param name="inflationPercentage">Whether and how far the texture rect should be inflated for excess padding,
    /// as a percentage of the drawn size. Zero means no inflation.</param>
    /// <param name="blendRangeOverride">
    /// Whether the blend range of the texture should be overridden.
    /// If not set, defaults to the inflation amount.
    /// This is useful for overriding the logic in <see cref="QuadBatch{T}.AddAction"/> on smooth edges.
    /// </param>
    /// <param name="textureCoords">
    /// An optional texture rectangle within the texture to be used as texture coordinates for the <see cref="TexturedVertex2D"/>
    /// </param>
    public static void DrawQuad(
        this IRenderer renderer,
        Texture texture,
        Quad vertexQuad,
        ColourInfo drawColour,
        Quad originalShape,
        RectangleF? textureRect = null,
        Action<TexturedVertex2D>? vertexAction = null,
        Vector2? inflationPercentage = null,
        Vector2? blendRangeOverride = null,
        RectangleF? textureCoords = null)
    {
        // A disposed texture throws rather than silently drawing nothing.
        if (!texture.Available)
            throw new ObjectDisposedException(texture.ToString(), "Can not draw a quad with a disposed texture.");

        // When the texture cannot be bound, nothing is drawn and no vertices are queued.
        if (!renderer.BindTexture(texture))
            return;

        var localRect = texture.GetTextureRect(textureRect);

        // Inflate the coordinates
        var inflation = inflationPercentage != null
            ? new Vector2(inflationPercentage.Value.X * localRect.Width, inflationPercentage.Value.Y * localRect.Height)
            : Vector2.Zero;

        // When the texture is clamped to its edge, the texture rect is widened by a few texels
        // along the clamped axes so the draw inflation fits inside it.
        if ((renderer.CurrentWrapModeS == WrapMode.ClampToEdge || renderer.CurrentWrapModeT == WrapMode.ClampToEdge))
        {
            // The 4 texels are converted to normalised units per axis. On a 256-wide texture,
            // adjust.X is 4/256 = 0.015625.
            var adjust = Vector2.Zero;
            
            if (renderer.CurrentWrapModeS == WrapMode.ClampToEdge)
                adjust.X = 4f / texture.Width;
            
            if (renderer.CurrentWrapModeT == WrapMode.ClampToEdge)
                adjust.Y = 4f / texture.Height;

            localRect = localRect.Inflate(adjust);
        }

        // Texture coordinates fall back to textureRect when textureCoords is not given. localRect,
        // by contrast, always comes from textureRect.
        var texRect = texture.GetTextureRect(textureCoords ?? textureRect);

        // Only the sampled coordinates grow by the inflation; TextureRect keeps the clamp-widened
        // localRect as its bounds.
        texRect = texRect.Inflate(inflation);

        // Without a caller-supplied action, a quad batch kept per renderer is reused.
        vertexAction ??= _quadBatches.GetValue(renderer, r => r.CreateQuadBatch<TexturedVertex2D>(100, 1000)).AddAction;

        // Blend range defaults to the inflation, so the smooth-edge width matches the padding
        // added.
        var blendRange = blendRangeOverride ?? inflation;

        // To prevent the texture only partially filling the quad, the inflated rect is used for drawing.
        vertexAction(new TexturedVertex2D(renderer)
        {
            Position = vertexQuad.BottomLeft,
            TexturePosition = new Vector2(
                texRect.Left + originalShape.BottomLeft.X,
                texRect.Bottom - (1 - originalShape.BottomLeft.Y)),
            TextureRect = new Vector4(localRect.Left, localRect.Top, localRect.Right, localRect.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.BottomLeft.SRGB
        });
        vertexAction(new TexturedVertex2D(renderer)
        {
            Position = vertexQuad.BottomRight,
            TexturePosition = new Vector2(
                texRect.Right - (1 - originalShape.BottomRight.X),
                texRect.Bottom - (1 - originalShape.BottomRight.Y)),
            TextureRect = new Vector4(localRect.Left, localRect.Top, localRect.Right, localRect.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.BottomRight.SRGB
        });
        vertexAction(new TexturedVertex2D(renderer)
        {
            Position = vertexQuad.TopRight,
            TexturePosition = new Vector2(
                texRect.Right - (1 - originalShape.TopRight.X),
                texRect.Top - originalShape.TopRight.Y),
            TextureRect = new Vector4(localRect.Left, localRect.Top, localRect.Right, localRect.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.TopRight.SRGB
        });
        vertexAction(new TexturedVertex2D(renderer)
        {
            Position = vertexQuad.TopLeft,
            TexturePosition = new Vector2(
                texRect.Left + originalShape.TopLeft.X,
                texRect.Top - originalShape.TopLeft.Y),
            TextureRect = new Vector4(localRect.Left, localRect.Top, localRect.Right, localRect.Bottom),
            BlendRange = blendRange,
            Colour = drawColour.TopLeft.SRGB
        });
    }
    
    /// <summary>
    /// Updates the names of all children with respect to it's new path
    /// </summary>
    public static void UpdateChildNames(this PlaylistFolder playlistFolder)
    {
        // Folders are handled depth-first. Each subfolder's Path is set before recursing, so its
        // own FullPath is current when its children are updated.
        foreach (var item in playlistFolder.Content)
        {
            switch (item)
            {
                case PlaylistFolder subFolder:
                    subFolder.Path = playlistFolder.FullPath;
                    UpdateChildNames(subFolder);
                    break;
                case Playlist playlist:
                    playlist.Folder = playlistFolder.FullPath;
                    break;
            }
        }
    }

    /// <summary>
    /// Negates all rgb components of this colour, with optional alpha component inversion.
    /// </summary>
    /// <param name="colour">The colour to invert</param>
    /// <param name="includeAlpha">Whether to invert the alpha component.</param>
    public static Colour4 Invert(this Colour4 colour, bool includeAlpha = false) => new Colour4(
        1 - colour.R,
        1 - colour.G,
        1 - colour.B,
        includeAlpha ? 1 - colour.A : colour.A
    );

    public static LocalisableString GetLabel(this Judgement judgement)
    {
        return judgement switch
        {
            Judgement.Flawless => GlobalStrings.Flawless,
            Judgement.Perfect => GlobalStrings.Perfect,
            Judgement.Great => GlobalStrings.Great,
            Judgement.Fair => GlobalStrings.Fair,
            Judgement.Poor => GlobalStrings.Poor,
            Judgement.Miss => GlobalStrings.Miss,
            _ => throw new ArgumentOutOfRangeException(nameof(judgement), judgement, null),
        };
    }

    public static Colour4 GetAssociatedColour(this ScoreRank rank)
    {
        // S, SS, X and F have fixed colours. Other letters blend from tertiary toward primary by
        // their enum value over 5; a value of 2 gives 40% of the way.
        return rank.RankLetterType switch
        {
            ScoreRankLetter.S => GameColors.Primary,
            ScoreRankLetter.SS => GameColors.Secondary,
            ScoreRankLetter.X => GameColors.Secondary,
            ScoreRankLetter.F => Colour4.Red,
            _ => MathUtils.Lerp(
                GameColors.Tertiary,
                GameColors.Primary,
                (int)rank.RankLetterType / 5f
            )
        };
    }

    public static Colour4 GetAssociatedColour(this Judgement status, bool perfectWhite = false)
    {
        // The white override applies only to Flawless, and only when the caller asks for it.
        if (status == Judgement.Flawless && perfectWhite)
            return Colour4.White;
        // The enum value is spread over 0..1 by the last index. With six judgements, max is 5, so
        // the third value (2) lerps 0.4 of the way toward red.
        int max = Enum.GetValues<Judgement>().Length - 1;

        return MathUtils.Lerp(
            GameColors.Tertiary,
            new Colour4(255, 61, 61, 255),
            (int)status / (float)max
        );
    }
    
    public static SubJudgement ToSubJudgement(this int value) => new SubJudgement(value);

    #region Data Conversions

    /// <summary>
    /// Returns the string representation of an object.
    /// </summary>
    /// <param name="obj">The object to convert to a string.</param>
    public static string AsString(this object? obj) => Convert.ToString(obj);

    /// <summary>
    /// Returns the integer representation of an object.
    /// </summary>
    /// <param name="obj">The object to convert to an integer.</param>
    public static int AsInt(this object? obj) => Convert.ToInt32(obj);
    
    /// <summary>
    /// Returns the long representation of an object.
    /// </summary>
    /// <param name="obj">The object to convert to an integer.</param>
    public static long AsLong(this object? obj) => Convert.ToInt64(obj);

    /// <summary>
    /// Returns the floating point representation of an object.
    /// </summary>
    /// <param name="obj">The object to convert to a float.</param>
    public static float AsFloat(this object? obj) => Convert.ToSingle(obj);

    /// <summary>
    /// Returns the boolean representation of an object assuming it's stored as a byte.
    /// </summary>
    /// <param name="obj">The object to convert to a boolean.</param>
    public static bool AsBoolFromByte(this object? obj) => Convert.ToByte(obj) == 1;

    /// <summary>
    /// Returns the datetime representation of an object assuming it's stored as a Windows File Time.
    /// </summary>
    /// <param name="obj">The object to convert to a datetime.</param>
    public static DateTime AsDateTimeFromFileTime(this object? obj) => DateTime.FromFileTime(obj.AsLong());

    #endregion
    
    public static ReplayFrame? GetReplayFrame(this Replay replay, double time)
    {
        // A null replay or null frame list gives null instead of throwing. The frames must be
        // sorted by AudioTime.
        return replay?.Frames?.FindNearestBefore(x => x.AudioTime, time);
    }

    public static void GetKeys(this Replay replay, double time, out Dictionary<int, bool> inputs)
    {
        var frame = replay.GetReplayFrame(time);
        // Before the first frame, or without frames, an empty input map is used so callers always
        // receive a dictionary.
        frame ??= new ReplayFrame()
        {
            Inputs = Replay.EmptyInputs()
        };
        inputs = frame.Inputs;
    }

    public static Beatmap UpFromLegacy(this NorlaRix.Common.Beatmaps.Old.CommonBeatmap beatmap)
    {
        Beatmap res = new()
        {
            Title = beatmap.General.Title,
            Artist = beatmap.General.Artist,
            Creator = beatmap.General.Mapper,
            DifficultyName = beatmap.General.DiffName,
            Preview = beatmap.Metadata.Preview,
            AudioFile = beatmap.Metadata.AudioFile,
            BeatmapId = beatmap.Metadata.BeatmapID,
            BeatmapSetId = beatmap.Metadata.BeatmapsetID,
            VideoFile = beatmap.Metadata.BeatmapVideo,
            BackgroundFile = beatmap.Metadata.Background,
            ThumbnailFile = beatmap.Metadata.Thumbnail,
            Health = beatmap.Difficulty.Health,
            Sensitivity = beatmap.Difficulty.Sensivity
        };

        List<Event> events = new();

        foreach (var hitobject in beatmap.HitObjects)
        {
            // The old format has one hit sound per object, so it is copied to both the start and
            // end sounds, with group 0 and volume 1.
            res.HitObjects.Add(new HitObject()
            {
                StartTime = hitobject.Offset,
                Length = hitobject.Length,
                Position = hitobject.Position,
                Type = hitobject.Type,
                Direction = hitobject.Direction,
                StartHitSound = hitobject.HitSound,
                StartHitSoundGroup = 0,
                StartHitSoundVolume = 1,
                EndHitSound = hitobject.HitSound,
                EndHitSoundVolume = 1,
                EndHitSoundGroup = 0,
                Speed = 1
            });
        }

        foreach (var bpmChange in beatmap.BPMChanges)
        {
            // The old format stores no beat divisor, so every converted BPM change gets 4.
            events.Add(new BPMChange()
            {
                BPM = bpmChange.BPM,
                StartTime = bpmChange.Offset,
                BeatDivisor = 4
            });
        }

        foreach (var fever in beatmap.Fevers)
        {
            events.Add(new Fever()
            {
                StartTime = fever.Offset,
                State = fever.State
            });
        }

        foreach (var speedChange in beatmap.SpeedChanges)
        {
            events.Add(new SpeedChange()
            {
                StartTime = speedChange.Offset,
                Speed = speedChange.Speed
            });
        }
        
        // Events from the three sources are merged and stably sorted by start time. Ties keep the
        // order BPM changes, then fevers, then speed changes.
        res.Events.AddRange(events.OrderBy(e => e.StartTime));

        return res;
    }

    public static string SafeName(this User user)
        => user.Name.Trim().ToLowerInvariant().Replace(' ', '_');

    /// <summary>
    /// A capital letter gets a leading hyphen unless it is first, so "HitObject" becomes
    /// "hit-object".
    /// </summary>
    public static string CamelToKebabCase(this string text)
        => Regex.Replace(text, "(?<!^)([A-Z])", "-$1").ToLower();
    
    private static readonly ConcurrentDictionary<string, bool> _workingUris = new();

    /// <summary>
    /// The first character and each hyphen-led character are uppercased and the hyphens dropped, so
    /// "hit-object" becomes "HitObject".
    /// </summary>
    public static string KebabToPascalCase(this string text)
        => Regex.Replace(text, "(^\\w|-\\w)", m => m.Value.Replace("-", "").ToUpper());

    private static async Task WaitToPlace(string uri, CancellationToken tok, Stopwatch watch, int timeout)
    {
        // The loop spins until this URI is reserved or the timeout passes. On timeout it returns
        // anyway, so loading can go ahead without the reservation.
        while (!_workingUris.TryAdd(uri, true) && watch.ElapsedMilliseconds < timeout)
        {
            if (tok.IsCancellationRequested)
                throw new TaskCanceledException("Task has been cancelled using 'tok'", null, tok);
            // Yielding lets the task holding the URI progress, instead of blocking the thread.
            await Task.Yield();
        }
    }

    public static async Task LoadAsyncSprite(this Sprite sprite, TextureStore store, string uri, CancellationToken tok = default,
        int timeout = 1000)
    {
        var watch = Stopwatch.StartNew();
        // The set lists every URI this call may reserve, so the finally block releases each one,
        // even on an exception.
        HashSet<string> placedSet = [uri];

        await WaitToPlace(uri, tok, watch, timeout);
        try
        {
            var tex = store.Get(uri);
            sprite.Texture = tex;
        }
        finally
        {
            foreach (var name in placedSet)
                _workingUris.TryRemove(name, out _);
        }
    }

    public static async Task<Action> LoadAsyncSprite(this Sprite sprite, TextureStore store, string uri,
        string defaultUri, float animationTime = 100f, CancellationToken tok = default, int timeout = 1000)
    {
        var watch = Stopwatch.StartNew();
        HashSet<string> placedSet = [uri];

        await WaitToPlace(uri, tok, watch, timeout);
        try
        {
            var tex = store.Get(uri);
            // The default URI is tried only when the first lookup returns null and differs from
            // uri, so the same key is never reserved twice.
            if (tex is null && uri != defaultUri)
            {
                placedSet.Add(defaultUri);
                await WaitToPlace(defaultUri, tok, watch, timeout);
                tex = store.Get(defaultUri);
            }

            sprite.Texture = tex;

            // The fade is returned rather than run, leaving the caller to choose when it plays.
            return () => { sprite.FadeIn(animationTime); };
        }
        finally
        {
            // Release all the URIs we've reserved
            foreach (var name in placedSet)
                _workingUris.TryRemove(name, out _);
        }
    }

    public static ScoreRank GetOnlineScoreRank(this ScoreResponse response)
    {
        // Any status other than 2 ranks as F, whatever the score. Only exactly 1000000 is X; the
        // other bounds are exclusive, so 950000 ranks S.
        var rank = response.Status != 2 
            ? ScoreRankLetter.F 
            : response.ScoreValue switch
                {
                    1000000 => ScoreRankLetter.X,
                    > 950000 => ScoreRankLetter.SS,
                    > 875000 => ScoreRankLetter.S,
                    > 750000 => ScoreRankLetter.A,
                    > 675000 => ScoreRankLetter.B,
                    > 500000 => ScoreRankLetter.C,
                    > 375000 => ScoreRankLetter.D,
                    _ => ScoreRankLetter.E
                };

        // The full-combo flag is passed through unchanged for every rank, F included.
        return new ScoreRank(rank, response.FullCombo);
    }
}
