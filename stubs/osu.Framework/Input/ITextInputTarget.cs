// A stand-in for osu!framework: a drawable that takes typed text while it has the keyboard focus (a text box).
namespace osu.Framework.Input
{
    internal interface ITextInputTarget
    {
        /// <summary>Text typed while this drawable has the focus, one character per call.</summary>
        void TypeText(string text);
    }
}
