// A stand-in for osu!framework: a drawable that holds others.
namespace osu.Framework.Graphics.Containers
{
    public interface IContainer : IDrawable
    {
    }
}
