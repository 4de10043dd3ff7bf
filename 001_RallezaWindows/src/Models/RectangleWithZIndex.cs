/*
 * Pairs a System.Drawing rectangle with a stacking index and a name, and answers containment,
 * overlap and subtraction questions between such rectangles. The OnTop variants add the condition
 * that this rectangle's ZIndex is lower than the other's. SplitByOthers removes each overlapping
 * region and returns the leftover strips, and every strip keeps this rectangle's ZIndex and Name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Ralleza.Windows.Models
{
    class RectangleWithZIndex
    {
        private readonly Rectangle _rect;

        public RectangleWithZIndex(
            int x, int y, int width, int height, int zIndex, string name)
        {
            _rect = new Rectangle(new Point(x, y), new Size(width, height));
            ZIndex = zIndex;
            Name = name;
        }

        public int ZIndex { get; }

        public string Name { get; }

        public int X => _rect.X;

        public int Y => _rect.Y;

        public int Width => _rect.Width;

        public int Height => _rect.Height;

        public bool IsEmpty => _rect.IsEmpty;

        /// <summary>
        /// Equal ZIndex values never qualify; the other rectangle must have a strictly higher index
        /// and lie wholly inside this one.
        /// </summary>
        public bool IncludesOnTop(RectangleWithZIndex other)
            => ZIndex < other.ZIndex && Includes(other);

        public bool Includes(RectangleWithZIndex other)
        {
            var thisLeft = X;
            var thisRight = X + Width;
            var thisTop = Y;
            var thisBottom = Y + Height;

            var otherLeft = other.X;
            var otherRight = other.X + other.Width;
            var otherTop = other.Y;
            var otherBottom = other.Y + other.Height;

            // Edges compare inclusively, so a rectangle includes itself, and (0,0,10,10) includes
            // (2,2,8,8) because both right edges are 10. With non-negative sizes, the second test
            // in each pair already follows from the first.
            return thisLeft <= otherLeft && thisLeft <= otherRight
                && thisRight >= otherLeft && thisRight >= otherRight
                && thisTop <= otherTop && thisTop <= otherBottom
                && thisBottom >= otherTop && thisBottom >= otherBottom;
        }

        public bool IntersectsWithOnTop(RectangleWithZIndex other)
            => ZIndex < other.ZIndex && IntersectsWith(other);

        public bool IntersectsWith(RectangleWithZIndex other)
        {
            // Rectangle.IntersectsWith uses strict comparisons, so rectangles that only touch at
            // an edge do not count as intersecting.
            return _rect.IntersectsWith(other._rect);
        }

        /// <summary>
        /// For each overlapping other, up to four strips are cut: the full-width band above the
        /// overlap, the band left of it from its top down, the part below it under its width, and
        /// the band right of it from its top down. For example, (0,0,10,10) minus (4,4,2,2) gives
        /// (0,0,10,4), (0,4,4,6), (4,6,2,4) and (6,4,4,6), which together cover 96 of the 100
        /// units. Strips for different others are appended independently. When nothing overlaps,
        /// the result is an empty list rather than this rectangle.
        /// </summary>
        public List<RectangleWithZIndex> SplitByOthers(IReadOnlyCollection<RectangleWithZIndex> others)
        {
            var thisLeft = X;
            var thisRight = X + Width;
            var thisTop = Y;
            var thisBottom = Y + Height;

            var result = new List<RectangleWithZIndex>();

            foreach (var other in others)
            {
                // Rectangle.Intersect returns Rectangle.Empty when the two do not overlap, and the
                // IsEmpty check below relies on that.
                var intersection = Rectangle.Intersect(_rect, other._rect);

                if (!intersection.IsEmpty)
                {
                    var intLeft = intersection.X;
                    var intRight = intersection.X + intersection.Width;
                    var intTop = intersection.Y;
                    var intBottom = intersection.Y + intersection.Height;

                    var splittedParts = new List<RectangleWithZIndex>
                    {
                        new RectangleWithZIndex(
                            thisLeft, thisTop,
                            thisRight-thisLeft, intTop-thisTop, ZIndex, Name),

                        new RectangleWithZIndex(
                            thisLeft, intTop,
                            intLeft-thisLeft, thisBottom-intTop, ZIndex, Name),

                        new RectangleWithZIndex(
                            intLeft, intBottom,
                            intRight-intLeft, thisBottom-intBottom, ZIndex, Name),

                        new RectangleWithZIndex(
                            intRight, intTop,
                            thisRight-intRight, thisBottom-intTop, ZIndex, Name)
                    };

                    // Strips with zero width or height are dropped here, such as the top band when
                    // the overlap starts at this rectangle's top. IsEmpty alone only rejects a
                    // rectangle whose position and size are all zero.
                    result.AddRange(splittedParts.Where(x => !x.IsEmpty && x.Width>0 && x.Height>0));
                }
            }

            return result;
        }
    }
}
