/*
 * Declares an empty internal class that has no state and no behavior beyond its constructor.
 */
namespace Ralleza.Windows.Core
{
    class FilterAttribute
    {
        public FilterAttribute()
        {
        }
    }
}
