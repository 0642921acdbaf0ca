/*
 * Directory dialog handed out by the mobile provider, holding the chosen path, a type string that
 * starts empty, and a starting folder set to the desktop folder path.
 */
using System;
using System.Threading.Tasks;

namespace NorlaRix.Game.Platform.Providers.Mobile;

public class MobileDirectoryDialog : IDirectoryDialog
{
    public async Task<bool> ShowDialog()
    {
        throw new NotImplementedException("This element has not being designed and made in NorlaRix");
    }

    public string DirectoryPath { get; set; }
    public string Type { get; set; } = "";

    public string InitialDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
}
