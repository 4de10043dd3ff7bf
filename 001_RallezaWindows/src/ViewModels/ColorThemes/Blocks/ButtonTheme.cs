/*
 * Holds the brushes for one button style: background, border and font colors for each of four
 * states (normal, hover, disabled, pressed). The values are set through the constructor and can
 * only be reassigned by derived classes.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks
{
    class ButtonTheme
    {
        /// <summary>
        /// Parameters come in four groups of three (background, border, font), in the order normal,
        /// hover, disabled, pressed. When Newtonsoft builds this type through this constructor, the
        /// JSON keys are matched against these parameter names.
        /// </summary>
        public ButtonTheme(SolidColorBrush backgroundColor,
                            SolidColorBrush borderColor,
                            SolidColorBrush fontColor,
                            SolidColorBrush hoverBackgroundColor,
                            SolidColorBrush hoverBorderColor,
                            SolidColorBrush hoverFontColor,
                            SolidColorBrush disabledBackgroundColor,
                            SolidColorBrush disabledBorderColor,
                            SolidColorBrush disabledFontColor,
                            SolidColorBrush pressedBackgroundColor,
                            SolidColorBrush pressedBorderColor,
                            SolidColorBrush pressedFontColor)
        {
            // Only brush references are stored here, so one brush object handed to several
            // parameters is shared between them.
            BackgroundColor = backgroundColor;
            BorderColor = borderColor;
            FontColor = fontColor;
            HoverBackgroundColor = hoverBackgroundColor;
            HoverBorderColor = hoverBorderColor;
            HoverFontColor = hoverFontColor;
            DisabledBackgroundColor = disabledBackgroundColor;
            DisabledBorderColor = disabledBorderColor;
            DisabledFontColor = disabledFontColor;
            PressedBackgroundColor = pressedBackgroundColor;
            PressedBorderColor = pressedBorderColor;
            PressedFontColor = pressedFontColor;
        }

        /// <summary>
        /// Outside code can only read these properties, and the JSON reader cannot set them through
        /// the non-public setters. A derived theme may replace a brush after construction.
        /// </summary>
        public SolidColorBrush BackgroundColor { get; protected set; }
        public SolidColorBrush BorderColor { get; protected set; }
        public SolidColorBrush FontColor { get; protected set; }
        public SolidColorBrush HoverBackgroundColor { get; protected set; }
        public SolidColorBrush HoverBorderColor { get; protected set; }
        public SolidColorBrush HoverFontColor { get; protected set; }
        public SolidColorBrush DisabledBackgroundColor { get; protected set; }
        public SolidColorBrush DisabledBorderColor { get; protected set; }
        public SolidColorBrush DisabledFontColor { get; protected set; }
        public SolidColorBrush PressedBackgroundColor { get; protected set; }
        public SolidColorBrush PressedBorderColor { get; protected set; }
        public SolidColorBrush PressedFontColor { get; protected set; }
    }
}
