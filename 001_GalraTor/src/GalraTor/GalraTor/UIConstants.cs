/*
 * Fixed dialog colors, kept static readonly because a Color struct can't be declared const.
 */
using System.Drawing;

namespace Lanvevo.AntiMalware.UI
{
    public static class UIConstants
    {
        public static class Dialog
        {
            public static readonly Color DEFAULT_INFO_COLOR = Color.FromArgb(47, 121, 168);

            public static readonly Color DEFAULT_ERROR_COLOR = Color.FromArgb(213, 84, 1);
        }
    }
}
