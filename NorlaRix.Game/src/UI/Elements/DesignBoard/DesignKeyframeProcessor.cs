/*
 * Maps each transformation type to a setter and applies keyframed values to a target at a given
 * audio time. The setters are the dictionary's own entries, added by collection initialisation.
 * SetKeyFrames groups keyframes by transformation and sorts each group by time. ComputeStateFor
 * then, for each group, either holds a single value or blends the pair around the time.
 * SetKeyFrames must run before KeyFrames or ComputeStateFor, because _keyFrames starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaRix.Game.Enums.Design;
using NorlaRix.Game.Models.Design;
using NorlaRix.Game.Utils;
using osu.Framework.Graphics;

namespace NorlaRix.Game.UI.Elements.DesignBoard;

public class DesignKeyframeProcessor<T> : Dictionary<DesignableTransformationType, Action<T, object>>
{
    private Dictionary<DesignableTransformationType, DesignKeyframe[]> _keyFrames = null!;
    private DesignableTransformationType[]? _availableActions;
    
    public IReadOnlyDictionary<DesignableTransformationType, DesignKeyframe[]> KeyFrames => _keyFrames.AsReadOnly();

    /// <summary>
    /// Cached on first read, so setters added after that are left out of the array.
    /// </summary>
    public DesignableTransformationType[] AvailableActions => _availableActions ??= this.Select(static s => s.Key).ToArray();

    public void SetKeyFrames(List<DesignKeyframe> keyFrames)
    {
        // Keyframes X@0, Alpha@100 and X@50 become {X: [@0, @50], Alpha: [@100]}.
        _keyFrames = keyFrames.GroupBy(static s => s.Transformation).Where(static g => g.Any()).ToDictionary(static g => g.Key, static g => g.OrderBy(static s => s.AudioTime).ToArray());
    }

    public void ComputeStateFor(T target, double audioTime)
    {
        foreach (var (type, keyFrames) in KeyFrames)
        {
            if (keyFrames.Length == 1)
            {
                ApplyTransformation(target, type, keyFrames[0].Value);
            }
            else
            {
                var currentIndex = keyFrames.FindNearestIndexBefore(static s => s.AudioTime, audioTime);
                var nextIndex = currentIndex + 1;
                // With keyframes at 0, 50 and 100, a lookup index of 2 at time 150 gives nextIndex
                // 3, which equals the length, so keyframe 2's value holds. An index of -1 holds
                // keyframe 0 instead.
                if (currentIndex == -1 || nextIndex == keyFrames.Length)
                {
                    ApplyTransformation(target, type, keyFrames[Math.Max(currentIndex, 0)].Value);
                }
                else
                {
                    ApplyInterpolatedTransformation(target, type, keyFrames[currentIndex], keyFrames[nextIndex], audioTime);
                }
            }
        }
    }

    private void ApplyTransformation(T target, DesignableTransformationType type, object value)
    {
        // Throws KeyNotFoundException if a keyframe's transformation has no setter entry.
        this[type](target, value);
    }

    private void ApplyInterpolatedTransformation(T target, DesignableTransformationType type, DesignKeyframe prev, DesignKeyframe next, double audioTime)
    {
        // Only float and Colour4 values are blended, using the next keyframe's easing; any other
        // value type applies nothing between two keyframes.
        switch (prev.Value)
        {
            case float:
            {
                var lerp = MathUtils.CalculateLerp(prev.AudioTime, next.AudioTime, audioTime, (float)prev.Value,
                    (float)next.Value, next.Easing);
                ApplyTransformation(target, type, lerp);
                break;
            }
            case Colour4:
            {
                var lerp = MathUtils.CalculateLerp(prev.AudioTime, next.AudioTime, audioTime, (Colour4)prev.Value,
                    (Colour4)next.Value, next.Easing);
                ApplyTransformation(target, type, lerp);
                break;
            }
        }
    }
}
