// A stand-in for osu!framework: the transform methods on drawables and on transform sequences (FadeIn, MoveTo, ScaleTo, ...).
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using osu.Framework.Bindables;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Effects;
using osu.Framework.Graphics.Transforms;
using osuTK;

namespace osu.Framework.Graphics
{
    /// <summary>
    /// Builds transform sequences on drawables. Each method that takes a drawable starts a new
    /// TransformSequence at the drawable's transform start time. It then adds one PropertyTransform
    /// whose getter and setter delegates read and write the member; the end value is fixed, except
    /// in MoveToOffset, where it is computed from the start value. The member name passed to each
    /// transform is the key by which transforms of the same member replace each other. Each method
    /// that takes a TransformSequence goes through Append, which runs the matching drawable method
    /// with transforms starting at the sequence's current time and folds them into that sequence.
    /// TransformTo finds its property or field by reflection, walking up the base types, and
    /// converts values through implicit or explicit operators when the types differ.
    /// </summary>
    public static class TransformableExtensions
    {
        #region Building blocks

        private static TransformSequence<T> transform<T, TValue>(T drawable, string member, Func<TValue> getter, Action<TValue> setter, Func<TValue, TValue> endFromStart,
                                                                 double duration, Easing easing)
            where T : Drawable
            => new TransformSequence<T>(drawable).Add(new PropertyTransform<TValue>(member, getter, setter, endFromStart), duration, easing);

        private static TransformSequence<T> transformTo<T, TValue>(T drawable, string member, Func<TValue> getter, Action<TValue> setter, TValue newValue,
                                                                   double duration, Easing easing)
            where T : Drawable
            => transform(drawable, member, getter, setter, _ => newValue, duration, easing);

        /// <summary>Changes a property or field, found by name, to the value over the duration.</summary>
        public static TransformSequence<T> TransformTo<T, TValue>(this T drawable, string propertyOrFieldName, TValue newValue, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

            Type type = drawable.GetType();
            PropertyInfo property = null;
            for (Type t = type; t != null && property == null; t = t.BaseType)
                property = t.GetProperty(propertyOrFieldName, flags | BindingFlags.DeclaredOnly);

            FieldInfo field = null;
            if (property == null)
            {
                for (Type t = type; t != null && field == null; t = t.BaseType)
                    field = t.GetField(propertyOrFieldName, flags | BindingFlags.DeclaredOnly);
            }

            if (property == null && field == null)
                throw new InvalidOperationException($"{type.Name} has no property or field named {propertyOrFieldName}.");

            Type memberType = property?.PropertyType ?? field.FieldType;

            return transformTo(drawable, propertyOrFieldName,
                () => (TValue)convert(property != null ? property.GetValue(drawable) : field.GetValue(drawable), typeof(TValue)),
                v =>
                {
                    object value = convert(v, memberType);
                    if (property != null)
                        property.SetValue(drawable, value);
                    else
                        field.SetValue(drawable, value);
                },
                newValue, duration, easing);
        }

        /// <summary>Converts through a user-defined implicit conversion when the types differ (Colour4 to ColourInfo and back).</summary>
        private static object convert(object value, Type target)
        {
            if (value == null || target.IsInstanceOfType(value))
                return value;

            foreach (Type holder in new[] { target, value.GetType() })
            {
                foreach (MethodInfo method in holder.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == target
                                                                                         && method.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                        return method.Invoke(null, new[] { value });
                }
            }

            return Convert.ChangeType(value, target);
        }

        /// <summary>Changes a bindable's value over the duration.</summary>
        public static TransformSequence<T> TransformBindableTo<T, TValue>(this T drawable, Bindable<TValue> bindable, TValue newValue, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, $"{nameof(Bindable<TValue>)}#{RuntimeHelpers.GetHashCode(bindable)}", () => bindable.Value, v => bindable.Value = v, newValue, duration, easing);

        public static T With<T>(this T drawable, Action<T> adjustment)
            where T : Drawable
        {
            adjustment?.Invoke(drawable);
            return drawable;
        }

        #endregion

        #region Sequencing

        /// <summary>An empty sequence; transforms added to it start delay milliseconds from now.</summary>
        public static TransformSequence<T> Delay<T>(this T drawable, double delay)
            where T : Drawable
            => new TransformSequence<T>(drawable).Delay(delay);

        /// <summary>Runs the generated transforms again and again.</summary>
        public static TransformSequence<T> Loop<T>(this T drawable, Func<T, TransformSequence<T>> generator)
            where T : Drawable
            => Loop(drawable, 0, -1, generator);

        public static TransformSequence<T> Loop<T>(this T drawable, double pause, int numIters, Func<T, TransformSequence<T>> generator)
            where T : Drawable
            => new TransformSequence<T>(drawable).Append(generator).Loop(pause, numIters);

        #endregion

        #region Alpha

        public static TransformSequence<T> FadeTo<T>(this T drawable, float newAlpha, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Alpha), () => drawable.Alpha, v => drawable.Alpha = v, newAlpha, duration, easing);

        public static TransformSequence<T> FadeIn<T>(this T drawable, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => drawable.FadeTo(1, duration, easing);

        public static TransformSequence<T> FadeOut<T>(this T drawable, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => drawable.FadeTo(0, duration, easing);

        public static TransformSequence<T> FadeInFromZero<T>(this T drawable, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => drawable.FadeTo(0).Append(d => d.FadeIn(duration, easing));

        public static TransformSequence<T> FadeOutFromOne<T>(this T drawable, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => drawable.FadeTo(1).Append(d => d.FadeOut(duration, easing));

        #endregion

        #region Colour

        public static TransformSequence<T> FadeColour<T>(this T drawable, ColourInfo newColour, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Colour), () => drawable.Colour, v => drawable.Colour = v, newColour, duration, easing);

        /// <summary>Sets the colour to the flash colour at once, then fades back to the current colour.</summary>
        public static TransformSequence<T> FlashColour<T>(this T drawable, ColourInfo flashColour, double duration, Easing easing = Easing.None)
            where T : Drawable
        {
            ColourInfo endValue = drawable.Colour;
            return drawable.FadeColour(flashColour).Append(d => d.FadeColour(endValue, duration, easing));
        }

        /// <summary>Changes the alpha of the edge effect's colour.</summary>
        public static TransformSequence<T> FadeEdgeEffectTo<T>(this T container, float newAlpha, double duration = 0, Easing easing = Easing.None)
            where T : CompositeDrawable
            => transformTo(container, nameof(CompositeDrawable.EdgeEffect), () => container.EdgeEffect.Colour.Alpha,
                v =>
                {
                    EdgeEffectParameters effect = container.EdgeEffect;
                    effect.Colour = effect.Colour.SRGB.Opacity(v);
                    container.EdgeEffect = effect;
                },
                newAlpha, duration, easing);

        #endregion

        #region Position

        public static TransformSequence<T> MoveTo<T>(this T drawable, Vector2 newPosition, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Position), () => drawable.Position, v => drawable.Position = v, newPosition, duration, easing);

        public static TransformSequence<T> MoveToX<T>(this T drawable, float destination, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.X), () => drawable.X, v => drawable.X = v, destination, duration, easing);

        public static TransformSequence<T> MoveToY<T>(this T drawable, float destination, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Y), () => drawable.Y, v => drawable.Y = v, destination, duration, easing);

        /// <summary>Moves by the offset from wherever the drawable is when the transform starts.</summary>
        public static TransformSequence<T> MoveToOffset<T>(this T drawable, Vector2 offset, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transform(drawable, nameof(Drawable.Position), () => drawable.Position, v => drawable.Position = v, start => start + offset, duration, easing);

        #endregion

        #region Scale, rotation, size

        public static TransformSequence<T> ScaleTo<T>(this T drawable, float newScale, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => drawable.ScaleTo(new Vector2(newScale), duration, easing);

        public static TransformSequence<T> ScaleTo<T>(this T drawable, Vector2 newScale, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Scale), () => drawable.Scale, v => drawable.Scale = v, newScale, duration, easing);

        public static TransformSequence<T> RotateTo<T>(this T drawable, float newRotation, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Rotation), () => drawable.Rotation, v => drawable.Rotation = v, newRotation, duration, easing);

        public static TransformSequence<T> ResizeTo<T>(this T drawable, float newSize, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => drawable.ResizeTo(new Vector2(newSize), duration, easing);

        public static TransformSequence<T> ResizeTo<T>(this T drawable, Vector2 newSize, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Size), () => drawable.Size, v => drawable.Size = v, newSize, duration, easing);

        public static TransformSequence<T> ResizeWidthTo<T>(this T drawable, float newWidth, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Width), () => drawable.Width, v => drawable.Width = v, newWidth, duration, easing);

        public static TransformSequence<T> ResizeHeightTo<T>(this T drawable, float newHeight, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => transformTo(drawable, nameof(Drawable.Height), () => drawable.Height, v => drawable.Height = v, newHeight, duration, easing);

        #endregion

        #region The same on sequences (appended at the sequence's current point)

        public static TransformSequence<T> TransformTo<T, TValue>(this TransformSequence<T> t, string propertyOrFieldName, TValue newValue, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.TransformTo(propertyOrFieldName, newValue, duration, easing));

        public static TransformSequence<T> TransformBindableTo<T, TValue>(this TransformSequence<T> t, Bindable<TValue> bindable, TValue newValue, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.TransformBindableTo(bindable, newValue, duration, easing));

        public static TransformSequence<T> FadeTo<T>(this TransformSequence<T> t, float newAlpha, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FadeTo(newAlpha, duration, easing));

        public static TransformSequence<T> FadeIn<T>(this TransformSequence<T> t, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FadeIn(duration, easing));

        public static TransformSequence<T> FadeOut<T>(this TransformSequence<T> t, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FadeOut(duration, easing));

        public static TransformSequence<T> FadeInFromZero<T>(this TransformSequence<T> t, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FadeInFromZero(duration, easing));

        public static TransformSequence<T> FadeOutFromOne<T>(this TransformSequence<T> t, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FadeOutFromOne(duration, easing));

        public static TransformSequence<T> FadeColour<T>(this TransformSequence<T> t, ColourInfo newColour, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FadeColour(newColour, duration, easing));

        public static TransformSequence<T> FlashColour<T>(this TransformSequence<T> t, ColourInfo flashColour, double duration, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.FlashColour(flashColour, duration, easing));

        public static TransformSequence<T> MoveTo<T>(this TransformSequence<T> t, Vector2 newPosition, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.MoveTo(newPosition, duration, easing));

        public static TransformSequence<T> MoveToX<T>(this TransformSequence<T> t, float destination, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.MoveToX(destination, duration, easing));

        public static TransformSequence<T> MoveToY<T>(this TransformSequence<T> t, float destination, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.MoveToY(destination, duration, easing));

        public static TransformSequence<T> MoveToOffset<T>(this TransformSequence<T> t, Vector2 offset, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.MoveToOffset(offset, duration, easing));

        public static TransformSequence<T> ScaleTo<T>(this TransformSequence<T> t, float newScale, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.ScaleTo(newScale, duration, easing));

        public static TransformSequence<T> ScaleTo<T>(this TransformSequence<T> t, Vector2 newScale, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.ScaleTo(newScale, duration, easing));

        public static TransformSequence<T> RotateTo<T>(this TransformSequence<T> t, float newRotation, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.RotateTo(newRotation, duration, easing));

        public static TransformSequence<T> ResizeTo<T>(this TransformSequence<T> t, Vector2 newSize, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.ResizeTo(newSize, duration, easing));

        public static TransformSequence<T> ResizeWidthTo<T>(this TransformSequence<T> t, float newWidth, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.ResizeWidthTo(newWidth, duration, easing));

        public static TransformSequence<T> ResizeHeightTo<T>(this TransformSequence<T> t, float newHeight, double duration = 0, Easing easing = Easing.None)
            where T : Drawable
            => t.Append(o => o.ResizeHeightTo(newHeight, duration, easing));

        public static TransformSequence<T> FadeEdgeEffectTo<T>(this TransformSequence<T> t, float newAlpha, double duration = 0, Easing easing = Easing.None)
            where T : CompositeDrawable
            => t.Append(o => o.FadeEdgeEffectTo(newAlpha, duration, easing));

        #endregion
    }
}
