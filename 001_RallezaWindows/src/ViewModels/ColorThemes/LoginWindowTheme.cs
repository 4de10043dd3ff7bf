/*
 * Holds a sign-in form palette: label and text-box colors, a full set of sign-in button states,
 * and two text brushes for the forgot-password link. Resting looks are brushes, while hover,
 * focus, pressed and disabled looks are Color values.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class LoginWindowTheme
    {
        public SolidColorBrush LabelColor { get; set; }
        public SolidColorBrush TextBoxBackground { get; set; }
        public SolidColorBrush TextBoxFontColor { get; set; }
        public SolidColorBrush TextBoxBorder { get; set; }
        public Color TextBoxBorderHover { get; set; }
        public Color TextBoxBorderFocus { get; set; }

        /// <summary>
        /// Sign-in button: resting brushes come first, then Color pairs for hover, pressed and
        /// disabled, and only the disabled look also changes the text.
        /// </summary>
        public SolidColorBrush BtnSignInBackground { get; set; }
        public SolidColorBrush BtnSignInBorder { get; set; }
        public SolidColorBrush BtnSignInFontColor { get; set; }
        public Color BtnSignInHoverBackground { get; set; }
        public Color BtnSignInHoverBorder { get; set; }
        public Color BtnSignInPressedBackground { get; set; }
        public Color BtnSignInPressedBorder { get; set; }
        public Color BtnSignInDisabledBackground { get; set; }
        public Color BtnSignInDisabledBorder { get; set; }
        public Color BtnSignInDisabledFontColor { get; set; }

        /// <summary>
        /// The hover variant here is a brush, not a Color like the other hover values in this
        /// class.
        /// </summary>
        public SolidColorBrush BtnForgotPasswordFontColor { get; set; }
        public SolidColorBrush BtnForgotPasswordFontColorHover { get; set; }
    }
}
