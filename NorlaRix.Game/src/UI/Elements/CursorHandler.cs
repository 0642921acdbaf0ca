/*
 * Puts a full-screen cursor layer above all sibling drawables and drives both keyboard focus and
 * screenshots from it. Mouse moves reposition the inner CursorContainer, and a mouse press clears
 * any tab focus. Tab, unless Alt is held, asks the container to advance focus, and IsInTab records
 * whether that focus exists. Enter then activates the focused drawable. F9 starts a background
 * screenshot that flashes the screen, copies the image to the clipboard and, with Ctrl held, also
 * writes a PNG under the game path. Every UI change is scheduled back onto the update thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NorlaRix.Game.Constants;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Platform.Providers;
using osu.Framework.Allocation;
using osu.Framework.Bindables;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Colour;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.UserInterface;
using osu.Framework.Input;
using osu.Framework.Input.Events;
using osu.Framework.Logging;
using osu.Framework.Platform;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Image = SixLabors.ImageSharp.Image;

namespace NorlaRix.Game.UI.Elements;

/// <summary>
/// Implementing IRequireHighFrequencyMousePosition asks the framework for high-frequency mouse
/// position updates, so the cursor keeps up with the pointer.
/// </summary>
public class CursorHandler : Container, IRequireHighFrequencyMousePosition
{
    public Action? OnClickEvents { get; set; } = null;

    public bool IsInTab { get; set; } = false;


    public CursorContainer CursorContainer { get; set; }
    [Resolved]
    private GameHost Host { get; set; }

    [Resolved]
    private OverlayManager Overlays { get; set; }
    
    [Resolved]
    private IPlatformProvider PlatformProvider{ get; set; }

    [Resolved]
    private GameBase GameBase{ get; set; }
    
    [Resolved]
    private Clipboard Clipboard{ get; set; }

    public ColourInfo HoverColour { get; set; } = GameColors.PrimarySubtle;
    public ColourInfo OriginColour { get; set; } = Color4.White;

    public CursorHandler()
    {
        // The lowest possible depth draws this layer in front of every sibling.
        Depth = Int32.MinValue;
    }

    [BackgroundDependencyLoader]
    private void Load()
    {
        
        // AlwaysPresent keeps the layer updating and receiving input even when it shows nothing.
        AlwaysPresent = true;
        RelativeSizeAxes = Axes.Both;
        AddInternal(CursorContainer = new CursorContainer());
    }

    protected override bool OnMouseMove(MouseMoveEvent e)
    {
        CursorContainer.Position = e.MousePosition;


        return base.OnMouseMove(e);
    }

    protected override bool OnMouseDown(MouseDownEvent e)
    {
        // Any mouse press ends keyboard navigation, so a later Enter will not activate a stale tab
        // target.
        CursorContainer.CurrentTab = null;
        IsInTab = false;

        return base.OnMouseDown(e);
    }

    protected override bool OnKeyDown(KeyDownEvent e)
    {
        switch (e.Key)
        {
            case Key.Tab:
            {
                // Alt+Tab is left unhandled and returns false.
                if (e.AltPressed == false)
                {
                    var isInTab = CursorContainer.HandleTab();
                    IsInTab = isInTab;

                    // The key is consumed only when the container reports a tab target.
                    return isInTab;
                }

                break;
            }
            case Key.Enter or Key.KeypadEnter:
                if (IsInTab is true && CursorContainer.CurrentTab != null)
                {
                    var drawable = CursorContainer.CurrentTab as Drawable;

                    // A text box gets the raw key event instead of a click, since a click would
                    // only focus it.
                    if (drawable is TextBox)
                    {
                        (drawable as TextBox)!.TriggerEvent(e);
                    }
                    else
                    {
                        drawable.TriggerClick();
                    }

                    return true;
                }

                break;
            case Key.F9:
                // The key is not consumed. Ctrl+F9 also saves the screenshot to disk.
                TakeScreenshot(e.ControlPressed);
                break;
                
        }

        return false;
    }

    public
        void TakeScreenshot(bool saveToDesktop)
    {
        // Capture and file writing run off the update thread. Each scene-graph change below goes
        // through Schedule or Scheduler.Add.
        Task.Run(async () =>
        {
            try
            {
                using Image<Rgba32> image = await Host.TakeScreenshotAsync().ConfigureAwait(false);
                Schedule(() =>
                {
                    // A full-screen box at depth -1 sits above the cursor container and gives a
                    // flash that fades over 1000 ms and then removes itself.
                    var box = new Box()
                    {
                        RelativeSizeAxes = Axes.Both,
                        Depth = -1,
                    };
                    AddInternal(box);
                    box.FadeOut(1000, Easing.Out).Then().Expire();
                });
                Clipboard.SetImage(image);
                this.Scheduler.Add(() =>
                {
                    Overlays.ShowMessage("Screenshot Copied into clipboard !", Colour4.LimeGreen, 2000f);
                });
                if (saveToDesktop)
                {
                    Directory.CreateDirectory(Path.Combine(PlatformProvider.GamePath, "Screenshots"));
                    // The file name uses commas between hours, minutes and seconds because colons
                    // are not allowed in Windows file names.
                    string filePath = (DateTime.Now.ToString("dddd, dd MMMM yyyy HH,mm,ss") + ".png");
                    Logger.Log(filePath);
                    filePath = Path.Combine(PlatformProvider.GamePath, "Screenshots", filePath);
                    Logger.Log(filePath);
                    // The save is awaited inside the using scope, so the image is not disposed
                    // until the PNG is written.
                    await image.SaveAsPngAsync(filePath);
                    
                    Schedule(() =>
                    {
                        Overlays.ShowMessage($"Screenshot Also saved into Screenshot folder at {filePath}", Colour4.LimeGreen, 2000, () =>
                        {
                            // Invoking the notification opens the saved file.
                            GameBase.Open(filePath);
                        }, NotificationSource.System, true);
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "a");
            }
        });
    }
}
