// A stand-in for osu!framework: a source of input the host offers (here only the headless window's).
namespace osu.Framework.Input.Handlers
{
    public abstract class InputHandler
    {
    }
}
