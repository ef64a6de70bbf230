/*
 * Supplies a ToolStripProfessionalRenderer whose nested colour table uses two colours chosen once
 * by the dark flag: one fills the drop-down and its image margin, the other draws the menu border,
 * the item borders and the hovered item.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Secure.Auth.Suite.Windows.Infrastructure
{
    /// <summary>
    /// Paints the tray icon's menu dark or light, to match the Windows app theme.
    /// </summary>
    internal class ContextMenuRenderer : ToolStripProfessionalRenderer
    {
        public ContextMenuRenderer(bool dark) : base(new ContextMenuColors(dark))
        {
        }

        private class ContextMenuColors : ProfessionalColorTable
        {
            private readonly Color _background;
            private readonly Color _selected;

            public ContextMenuColors(bool dark)
            {
                // Dark gives a background of 43,43,43 and a highlight of 65,65,65; light gives 249
                // and 229 on each channel, so in both themes the highlight stands apart from the
                // background.
                _background = dark ? Color.FromArgb(43, 43, 43) : Color.FromArgb(249, 249, 249);
                _selected = dark ? Color.FromArgb(65, 65, 65) : Color.FromArgb(229, 229, 229);
            }

            public override Color ToolStripDropDownBackground => _background;
            /// <summary>
            /// Giving the begin, middle and end of the image margin gradient the same colour makes
            /// the margin flat and the same as the menu background.
            /// </summary>
            public override Color ImageMarginGradientBegin => _background;
            public override Color ImageMarginGradientMiddle => _background;
            public override Color ImageMarginGradientEnd => _background;
            /// <summary>
            /// Borders share the highlight colour, so a selected item's border blends into its
            /// fill.
            /// </summary>
            public override Color MenuBorder => _selected;
            public override Color MenuItemBorder => _selected;
            public override Color MenuItemSelected => _selected;
        }
    }
}
