using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Garroza.Application.ViewModels.Controls;
using Garroza.Domain.Models;
using Garroza.IoC;
using Garroza.Platform.Abstractions;
using Microsoft.Extensions.Logging;

namespace Garroza.PopupViews
{
    public class NoteDetailsPopupContent : UserControl
    {
        /// <summary>
        /// Parameterless constructor is for the XAML loader and designer; it sets no DataContext.
        /// </summary>
        public NoteDetailsPopupContent()
        {
            InitializeComponent();
        }

        public NoteDetailsPopupContent(Note note)
        {
            InitializeComponent();

            // A source equal to "Garroza" is passed as empty, so the view hides the source row
            // for notes created in the app itself.
            DataContext = new NoteDetailsViewModel(note.Message, note.Description, note.Source == "Garroza" ? "" : note.Source,
                note.ExternalUrl, DependencyContainer.Instance.Get<INativeApiService>(),
                DependencyContainer.Instance.Get<ILogger<NoteDetailsViewModel>>());
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
