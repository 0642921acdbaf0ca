// A stand-in for osu!framework: a drawable showing one icon of an icon font (nothing is drawn).
namespace osu.Framework.Graphics.Sprites
{
    public partial class SpriteIcon : Containers.CompositeDrawable
    {
        private IconUsage icon;

        public IconUsage Icon
        {
            get => icon;
            set
            {
                if (icon.Icon == value.Icon && icon.FontName == value.FontName)
                    return;

                icon = value;
                Invalidate();
            }
        }

        public bool Shadow { get; set; }
    }
}
