/*
 * Exposes a single ApplicationViewModel through a static Instance, created when the type is first
 * used. In the designer it uses the parameterless view model. At run time it passes the theme name
 * read from settings.
 */
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace Ralleza.Windows.ViewModels
{
    class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; private set; } = new ViewModelLocator();

        public ApplicationViewModel ApplicationViewModel { get; private set; }

        public ViewModelLocator()
        {
            // A fresh DependencyObject is created only to ask DesignerProperties whether the code
            // is running inside the designer.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {// for design mode
                ApplicationViewModel = new ApplicationViewModel();
            }
            else
            {
                var theme = SettingsService.GetThemeName();

                ApplicationViewModel = new ApplicationViewModel(theme);

            }
        }
    }
}
