/*
 * Lets the user pick a month, year, report type and projects, then fetches the matching report
 * from the web service and saves it as a CSV file. Project names in the templated list box are
 * mapped to ids through the view model. Button_Click awaits the request behind a cancellable
 * progress dialog and hands the response to MonthlyReportService for the CSV text. The selection
 * handler keeps the All entry and single projects from being selected together.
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
    /// Interaction logic for MonthlyProReportWindow.xaml
    /// </summary>
	public partial class MonthlyProReportWindow : Window
    {
		private readonly MonthlyProWindowViewModel _viewModel = new MonthlyProWindowViewModel();
		private readonly MonthlyReportService _service = new MonthlyReportService();

		public MonthlyProReportWindow()
        {
			InitializeComponent();
			DataContext = _viewModel;
		}

		private async void Button_Click(object sender, RoutedEventArgs e)
		{
			var projects = GetSelectedProjectIds();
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

			var month = _viewModel.GetSelectedMonth();
			var year = _viewModel.GetSelectedYear();
			var reportType = _viewModel.GetSelectedReportType();

			// The request runs on a thread-pool thread, and the await resumes on the UI thread, so
			// closing the dialog and opening the save dialog afterwards stay on that thread.
			var response = await Task.Run(async () => await App.WebService.MonthlyProReport(month, year, projects, reportType, cts.Token));
			newAlertWithProggress.Close();
			if (response == null)
			{
				MessageBoxEx.Show(Locale.Failed_to_get_report_data);
				return;
			}

			using (var saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				// The name is the report-type prefix plus today's date as MM-dd-yyyy; for example,
				// the idle-time type gives a name starting with Inactive_time_.
				saveFileDialog.FileName = $"{GetReportPrefix()}_{DateTime.Today.ToString("MM-dd-yyyy")}.csv";
				saveFileDialog.DefaultExt = ".csv";
				if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					System.IO.File.WriteAllText(saveFileDialog.FileName, _service.ToCsv(response));
				}
			}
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

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The list box is part of ProjectsSelect's template and is found by the name lstBox,
			// so this lookup waits for Loaded; the window starts with All selected.
			var projectsListBox = (ListBox)ProjectsSelect.Template.FindName("lstBox", ProjectsSelect);
			projectsListBox.SelectedItems.Add(Locale.Options_All);
		}

		private void BtnClose_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private string GetReportPrefix()
		{
			// Any report type other than the two listed falls back to Monthly_stats.
			switch (_viewModel.GetSelectedReportType())
			{
				case "idle-time":
					return "Inactive_time";
				case "out-of-limit-time":
					return "Out_of_limit_time";
				default:
					return "Monthly_stats";
			}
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

	}

}
