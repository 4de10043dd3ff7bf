using System.Windows;

namespace Ralleza.Windows.ViewModels.DisplayModes
{
    public class MinimizedDisplayModeWithOpacity : MinimizedDisplayMode
    {
        public MinimizedDisplayModeWithOpacity(Point p, int opacityPercent):base(p)
        {
            // Out-of-range input falls back to fully opaque: 150 becomes 100, which gives 1.0.
            if (opacityPercent < 0 || opacityPercent > 100)
            {
                opacityPercent = 100;
            }

            // Casting before dividing avoids integer division: 40 gives 0.4 rather than 0.
            Opacity = (double) opacityPercent / 100;
        }
    }
}
