using System.Windows.Controls;

namespace Ralleza.Windows
{
    /// <summary>
    /// The application's logo as the About, Error and DownTime windows show it.
    /// </summary>
    public partial class AppLogo : UserControl
    {
        public AppLogo()
        {
            InitializeComponent();
        }
    }
}
