/*
 * Shared look for the UI: colors from Tools.ToColor, brushes made from them, Arial fonts and
 * vertically centred string formats. All are static and shared, so a caller that disposed one
 * would break every other user.
 */
using System.Drawing;
using FlaxClient.Utilities;

namespace FlaxClient.UI
{
    internal static class Style
    {
        public static readonly Color BackgroundColor = Tools.ToColor(0xFF1C1C1C);
        public static readonly Color PrimaryColor = Tools.ToColor(0xFF007ACC);
        public static readonly Color SecondaryColor = Tools.ToColor(0xFF2D2D30);
        public static readonly Color HighlightColor = Tools.ToColor(0xFF54545C);
        public static readonly Color ProgressColor = Tools.ToColor(0xFF0AD328);

        public static readonly Color TextPrimaryColor = Tools.ToColor(0xFFFFFFFF);
        public static readonly Color TextSecondaryColor = Tools.ToColor(0xFFDFDFDF);
        public static readonly Color TextInActiveColor = Tools.ToColor(0xFFD1D1D1);

        /// <summary>
        /// Static field initializers run in textual order, so the colors must stay declared above
        /// the brushes built from them.
        /// </summary>
        public static readonly SolidBrush BackgroundBrush = new SolidBrush(BackgroundColor);
        public static readonly SolidBrush PrimaryBrush = new SolidBrush(PrimaryColor);
        public static readonly SolidBrush SecondaryBrush = new SolidBrush(SecondaryColor);
        public static readonly SolidBrush HighlightBrush = new SolidBrush(HighlightColor);
        public static readonly SolidBrush ProgressBrush = new SolidBrush(ProgressColor);

        public static readonly SolidBrush TextPrimaryBrush = new SolidBrush(TextPrimaryColor);
        public static readonly SolidBrush TextSecondaryBrush = new SolidBrush(TextSecondaryColor);
        public static readonly SolidBrush TextInActiveBrush = new SolidBrush(TextInActiveColor);

        /// <summary>
        /// Sizes are in points, the Font constructor's default unit.
        /// </summary>
        public static readonly Font FontLarge = new Font("Arial", 18);
        public static readonly Font FontMedium = new Font("Arial", 14);
        public static readonly Font FontSmall = new Font("Arial", 9);

        /// <summary>
        /// Each format centres text vertically; they differ only in horizontal alignment: near,
        /// centre or far.
        /// </summary>
        public static readonly StringFormat FormatCenterMiddle = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };

        public static readonly StringFormat FormatLeftMiddle = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center
        };

        /// <summary>
        /// Far alignment puts left-to-right text at the right edge; StatusStrip uses it for its
        /// status label.
        /// </summary>
        public static readonly StringFormat FormatRightMiddle = new StringFormat
        {
            Alignment = StringAlignment.Far,
            LineAlignment = StringAlignment.Center
        };
    }
}
