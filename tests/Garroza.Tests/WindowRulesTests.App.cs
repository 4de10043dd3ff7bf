using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using Xunit;

namespace Garroza.Tests
{
    /// <summary>
    /// Input checks of view models whose constructors read App (not loadable under Mono): the
    /// rules are run on instances made without their constructors.
    /// </summary>
    public class WindowRulesAppTests
    {
        public WindowRulesAppTests()
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en");
        }

        [Fact]
        public void Manual_time_checks_project_comment_future_and_order()
        {
            var vm = (ManualTimeWindowViewModel)FormatterServices.GetUninitializedObject(typeof(ManualTimeWindowViewModel));
            vm.SelectedNote = new NoteViewModel { InternalId = Guid.Empty };
            vm.Comment = "abc";
            vm.Date = DateTime.Today.AddDays(1);
            vm.TimeStart = TimeSpan.FromHours(2);
            vm.TimeEnd = TimeSpan.FromHours(1);

            vm.ResetErrors();
            Assert.False(vm.ValidateData());
            Assert.Equal(Locale.ManualTime_Project_required, vm.SelectedProjectError);
            Assert.Equal(Locale.Manual_time_Comment_required, vm.CommentErrror);
            Assert.Equal(Locale.ManualTime_You_can_not_add_time_in_the_future, vm.DateError);
            Assert.Equal(Locale.ManualTime_You_can_not_add_time_in_the_future, vm.TimeStartError);

            vm.SelectedProject = new ProjectViewModel();
            vm.SelectedNote = new NoteViewModel { InternalId = Guid.NewGuid() };
            vm.Date = DateTime.Today.AddDays(-1);
            vm.ResetErrors();
            Assert.False(vm.ValidateData());
            Assert.Equal(Locale.Manual_Time_Start_time_should_be_before_end_time, vm.TimeStartError);
            Assert.Equal(Locale.Manual_time_End_time_should_be_after_start_time, vm.TimeEndError);
            Assert.Equal("", vm.CommentErrror);

            vm.TimeEnd = vm.TimeStart;
            vm.ResetErrors();
            Assert.True(vm.ValidateData());
        }

        [Fact]
        public void Diagnostics_checks_subject_and_the_users_own_description_text()
        {
            const string systemBlock = "---\nComputer name: PC\n";
            var vm = (DiagnosticsWindowViewModel)FormatterServices.GetUninitializedObject(typeof(DiagnosticsWindowViewModel));
            typeof(DiagnosticsWindowViewModel).GetField("_diagnostics_System_information", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(vm, systemBlock);

            vm.Subject = " ";
            vm.Description = "\n\nshort" + systemBlock;
            vm.ResetErrors();
            Assert.False(vm.ValidateInputs());
            Assert.Equal(Locale.Diagnostics_Subject_is_required, vm.SubjectError);
            Assert.Equal(Locale.Diagnostics_Description_min_length, vm.DescriptionError);

            vm.Subject = new string('s', 121);
            vm.Description = new string('d', 1000) + systemBlock;
            vm.ResetErrors();
            Assert.False(vm.ValidateInputs());
            Assert.Equal("2) Max length is 120 characters. You have entered 121.", vm.SubjectError);
            Assert.Equal("4) Max length is 5000 characters. You have entered 1000.", vm.DescriptionError);

            vm.Subject = "Question";
            vm.Description = "The clock stopped twice today." + systemBlock;
            vm.ResetErrors();
            Assert.True(vm.ValidateInputs());
        }
    }
}
