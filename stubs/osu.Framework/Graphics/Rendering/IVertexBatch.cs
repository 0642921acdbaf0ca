// A stand-in for osu!framework: a batch that vertices are added to (inert: they are counted, never drawn).
using System;

namespace osu.Framework.Graphics.Rendering
{
    public interface IVertexBatch<in T> : IDisposable
        where T : struct
    {
        Action<T> AddAction { get; }
    }
}
