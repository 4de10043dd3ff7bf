/*
 * Provides rectangle helpers that return a new rectangle and leave the input unchanged. One helper
 * scales position and size by separate X and Y factors, and the other two shift the rectangle
 * along a single axis.
 */
using System.Drawing;

namespace Ralleza.Windows.Core.Extensions
{
    static class DrawingExtensions
    {
        /// <summary>
        /// The int cast truncates each product toward zero, so X=3 and Width=5 scaled by 1.5 give
        /// X=4 and Width=7, not rounded values.
        /// </summary>
        public static Rectangle Scale(this Rectangle rectangle, float scaleX, float scaleY)
        {
            return new Rectangle
            {
                X = (int) (rectangle.X * scaleX),
                Y = (int) (rectangle.Y * scaleY),
                Width = (int) (rectangle.Width * scaleX),
                Height = (int) (rectangle.Height * scaleY)
            };
        }

        /// <summary>
        /// Only X changes, and a negative offset moves the rectangle left, while its size is kept.
        /// </summary>
        public static Rectangle OffsetX(this Rectangle rectangle, int offset)
        {
            return new Rectangle
            {
                X = rectangle.X + offset,
                Y = rectangle.Y,
                Width = rectangle.Width,
                Height = rectangle.Height
            };
        }

        /// <summary>
        /// Only Y changes, and a negative offset moves the rectangle up.
        /// </summary>
        public static Rectangle OffsetY(this Rectangle rectangle, int offset)
        {
            return new Rectangle
            {
                X = rectangle.X,
                Y = rectangle.Y + offset,
                Width = rectangle.Width,
                Height = rectangle.Height
            };
        }
    }
}
