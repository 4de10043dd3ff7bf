/*
 * Searches a WPF visual tree depth-first for the first element of a given type, starting with the
 * element itself, and returns null when none is found.
 */
using System.Windows;
using System.Windows.Media;
using JetBrains.Annotations;

namespace Ralleza.Windows.Core.Extensions
{
    public static class VisualExtensions
    {
        [CanBeNull]
        public static T FindVisualDescendant<T>(this Visual element)
            where T : Visual
        {
            if (element == null)
                return null;

            if (element is T descendant)
                return descendant;

            (element as FrameworkElement)?.ApplyTemplate();

            // The template is applied before the children are counted, so children created by a
            // control template are present to be counted.
            var childrenCount = VisualTreeHelper.GetChildrenCount(element);

            for (var i = 0; i < childrenCount; i++)
            {
                // A child that is not a Visual becomes null, and the recursive call returns null
                // for it, so the loop moves on to the next child.
                var visualChild = VisualTreeHelper.GetChild(element, i) as Visual;

                var visualResult = visualChild.FindVisualDescendant<T>();

                if (visualResult != null)
                    return visualResult;
            }

            return null;
        }
    }
}
