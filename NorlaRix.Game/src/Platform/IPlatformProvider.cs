/*
 * Platform services the game asks for: a file dialog and a hardware fingerprint string.
 */
namespace NorlaRix.Game.Platform;

public interface IPlatformProvider
{
    public IFileDialog GetFileDialog();

    public string GetHWIDFingerPrint();
}
