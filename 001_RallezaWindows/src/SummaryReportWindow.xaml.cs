/*
 * Lets the user pick a date range, projects and display options, then fetches a summary report
 * from the web service and saves it as a CSV file. Names picked in two templated list boxes are
 * mapped to project ids and option values through the view model, which also holds the start and
 * end dates. Button_Click gathers these values and awaits the request behind a cancellable
 * progress dialog. It then passes the response to SummaryReportService for the CSV text. Selection
 * handlers keep All from being selected together with single projects and limit each date picker
 * by the other's date.
 */
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ListBox = System.Windows.Controls.ListBox;

namespace Ralleza.Windows
{
    /// <summary>
    /// Interaction logic for SummaryReportWindow.xaml
    /// </summary>
	public partial class SummaryReportWindow : Window
    {
		private readonly SummaryReportWindowViewModel _viewModel = new SummaryReportWindowViewModel();
		private readonly SummaryReportService _service = new SummaryReportService();

		public SummaryReportWindow()
        {
			InitializeComponent();
			DataContext = _viewModel;
		}

		private async void Button_Click(object sender, RoutedEventArgs e)
		{
			var projects = GetSelectedProjectIds();
			var displayOptions = GetSelectedDisplayOptions();

			// Cancelled only by the progress dialog's Cancel button; its token goes into the web
			// request.
			CancellationTokenSource cts = new CancellationTokenSource();
			AlertWithProgress newAlertWithProggress = new AlertWithProgress
			{
				Owner = this
			};
			newAlertWithProggress.control_Btn_Cancel.Click += (ob, s) =>
			{
				cts.Cancel();
			};

			newAlertWithProggress.control_Btn_Ok.IsEnabled = false;
			newAlertWithProggress.control_ProgressBar.IsIndeterminate = true;
			newAlertWithProggress.Title = Locale.Fetching_report_data;
			newAlertWithProggress.Show();

			// .Date drops the time of day from both bounds; the request runs off the UI thread,
			// and the await returns to the UI thread before the dialog is closed.
			var response = await Task.Run(async () => await App.WebService.SummaryReport(_viewModel.StartDate.Date, _viewModel.EndDate.Date, projects, displayOptions, cts.Token));
			newAlertWithProggress.Close();

			if (response == null)
			{
				MessageBoxEx.Show(Locale.Failed_to_get_report_data);
				return;
			}

			using (var saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				// Unlike the monthly report, the name prefix is fixed, followed by today's date as
				// MM-dd-yyyy.
				saveFileDialog.FileName = $"Accounting_Summary_{DateTime.Today.ToString("MM-dd-yyyy")}.csv";
				saveFileDialog.DefaultExt = ".csv";
				if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					System.IO.File.WriteAllText(saveFileDialog.FileName, _service.ToCsv(response));
				}
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The list box comes from ProjectsSelect's template and is found by the name lstBox,
			// so the lookup waits for Loaded; All starts selected.
			var projectsListBox = (ListBox)ProjectsSelect.Template.FindName("lstBox", ProjectsSelect);
			projectsListBox.SelectedItems.Add(Locale.Options_All);
		}

		private List<Guid> GetSelectedProjectIds()
		{
			// Names mapping to Guid.Empty, which the selection handler treats as All, are skipped,
			// so a selection of only All yields an empty list.
			var projectsIds = new List<Guid>();
			var projectsListBox = (ListBox)ProjectsSelect.Template.FindName("lstBox", ProjectsSelect);
			var selectedItems = projectsListBox.SelectedItems;
			if (selectedItems == null)
				return projectsIds;

			if (selectedItems.Count == 0)
				return projectsIds;

			foreach (var item in selectedItems)
			{
				var id = _viewModel.GetProjectIdByName(item as string);
				if (id != Guid.Empty)
					projectsIds.Add(id);
			}
			
			return projectsIds;
		}

		private List<string> GetSelectedDisplayOptions()
		{
			// Names the view model maps to null or an empty string are left out, so only
			// recognised option values are sent.
			var options = new List<string>();
			var optionsListBox = (ListBox)DisplayOptionsSelect.Template.FindName("lstBox", DisplayOptionsSelect);
            var selectedItems = optionsListBox.SelectedItems;
            if (selectedItems == null)
				return options;

			if (selectedItems.Count == 0)
				return options;

			foreach (var item in selectedItems)
			{
				var option = _viewModel.GetDisplayOptionByName(item as string);
				if (!string.IsNullOrEmpty(option))
					options.Add(option);
			}

			return options;
		}

		private void BtnClose_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void ProjectsSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var allString = Locale.Options_All;
			var projectsListBox = (ListBox)ProjectsSelect.Template.FindName("lstBox", ProjectsSelect);
			var selectedProjects = projectsListBox.SelectedItems;
			var selectedNames = selectedProjects.Cast<string>().ToList();
			// An empty selection is refilled with All; adding it raises SelectionChanged again,
			// and that call then finds a non-empty list.
			if (!selectedNames.Any())
			{
				selectedProjects.Add(allString);
				return;
			}

			foreach (string addedName in e.AddedItems)
			{
				if (addedName == null)
					return;

				// Example: with All selected, picking Alpha gives {All, Alpha}; Alpha has a real
				// id, so isProjectAddedToAll is true and All is removed, leaving {Alpha}. Picking
				// All while Alpha is selected removes Alpha instead.
				var isAllAdded = _viewModel.GetProjectIdByName(addedName) == Guid.Empty;
				var isAllAddedToOthers = isAllAdded && selectedNames.Any(x => x != addedName);
				var isProjectAddedToAll = !isAllAdded && selectedNames.Any(x => x == allString);
				if (isAllAddedToOthers || isProjectAddedToAll)
				{
					selectedNames.Where(x => x != addedName).ToList().ForEach(x => selectedProjects.Remove(x));
					return;
				}
			}
		}

		private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// Each picker limits the other: the end picker blacks out every day before the chosen
			// start, and the start picker every day after the chosen end. For example, a start on
			// the 10th blacks out end dates up to the 9th. Clearing first replaces the earlier
			// range, so ranges do not build up as dates change.
			if (DatePickerStart.SelectedDate != null)
			{
				DatePickerEnd.BlackoutDates.Clear();
				DatePickerEnd.BlackoutDates.Add(new CalendarDateRange { End = DatePickerStart.SelectedDate.Value.Date.AddDays(-1) });
			}
			
			if (DatePickerEnd.SelectedDate != null)
			{
				DatePickerStart.BlackoutDates.Clear();
				DatePickerStart.BlackoutDates.Add(new CalendarDateRange { Start = DatePickerEnd.SelectedDate.Value.Date.AddDays(1) });
			}
		}
	}
}
