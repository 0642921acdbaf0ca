/*
 * A drawable entry in a directory picker, with a settable ID, a read-only name and the FolderFile
 * it stands for.
 */
using NorlaRix.Game.Models.IO;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Transforms;

namespace NorlaRix.Game.Interfaces.FilePickers;

public interface IDirectoryElement : IDrawable, ITransformable
{
    int ID { get; set; }
    string Name { get; }

    FolderFile FileFolder { get; }
}
