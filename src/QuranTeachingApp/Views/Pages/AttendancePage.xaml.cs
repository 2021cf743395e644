/*
 * Code-behind for a WPF page that takes attendance for one class on one day. Choosing a class or
 * date reloads the grid: every student enrolled in the class defaults to the localized "present"
 * text, and any stored row for that day replaces it. Save replaces the stored rows for that class
 * and day with what the grid holds. Counters below the grid are recounted after each load and each
 * finished cell edit. Print and CSV export reuse the loaded data, and each database operation
 * opens its own short-lived QuranDbContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Microsoft.EntityFrameworkCore;

namespace QuranTeachingApp.Views.Pages
{
    /// <summary>
    /// Attendance tracking page
    /// </summary>
    public partial class AttendancePage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Holds the four localized status strings the grid offers; the setter raises
        /// PropertyChanged so a binding picks up a freshly built collection.
        /// </summary>
        private ObservableCollection<string> _statusOptions = new ObservableCollection<string>();

        public ObservableCollection<string> StatusOptions
        {
            get => _statusOptions;
            set
            {
                _statusOptions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusOptions)));
            }
        }

        /// <summary>
        /// Plain list behind the grid; the grid itself gets a separate ObservableCollection copy
        /// built from it, and save and export read that copy.
        /// </summary>
        private List<AttendanceRecord> _currentAttendanceRecords = new List<AttendanceRecord>();

        public AttendancePage()
        {
            InitializeComponent();
            // The page is its own DataContext so XAML can bind to StatusOptions.
            this.DataContext = this;
            this.Loaded += AttendancePage_Loaded;
            // No class is selected yet at this point, so the date-changed handler's guard skips
            // loading until LoadClasses picks a class.
            DpAttendanceDate.SelectedDate = DateTime.Today;

            // Refresh statistics when a cell edit finishes
            AttendanceDataGrid.CellEditEnding += AttendanceDataGrid_CellEditEnding;
        }

        /// <summary>
        /// CellEditEnding fires before the edited value is written back to the AttendanceRecord, so
        /// the recount is queued at Background priority to run after the commit; counting
        /// immediately would show the old status.
        /// </summary>
        private void AttendanceDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Refresh stats after edit
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Does nothing when the grid was cleared to null, as happens for a class with no
                // students.
                if (AttendanceDataGrid.ItemsSource is ObservableCollection<AttendanceRecord> records)
                {
                    UpdateStatistics(records.ToList());
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Status options come first so the grid's choices exist before LoadClasses triggers the
        /// first attendance load.
        /// </summary>
        private async void AttendancePage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadStatusOptions();
            await LoadClasses();
        }

        // Load status options using the current language
        private void LoadStatusOptions()
        {
            var languageService = LanguageService.Instance;
            // Order here fixes the order of choices in the grid; the strings are the same keys
            // UpdateStatistics compares against, so statuses are stored and counted as localized
            // text.
            StatusOptions = new ObservableCollection<string>
            {
                languageService.GetString("StatusPresent"),
                languageService.GetString("StatusAbsent"),
                languageService.GetString("StatusExcused"),
                languageService.GetString("StatusLate")
            };
        }

        private async Task LoadClasses()
        {
            try
            {
                using var context = new QuranDbContext();
                // Only active classes are listed, sorted by name.
                var classes = await context.Classes
                    .Where(c => c.IsActive)
                    .OrderBy(c => c.ClassName)
                    .ToListAsync();

                CmbClass.ItemsSource = classes;
                if (classes.Any())
                {
                    // Setting the index raises CmbClass_SelectionChanged, which loads attendance
                    // for the first class; with no active classes nothing is selected and the grid
                    // stays unloaded.
                    CmbClass.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error loading classes");
                var languageService = LanguageService.Instance;
                // Failures are logged and shown, not rethrown, so callers such as BtnRefresh_Click
                // continue after a failed load.
                MessageBox.Show($"{languageService.GetString("Error")}: {ex.Message}",
                    languageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Both this handler and the date handler need a selected class and a date before loading.
        /// </summary>
        private async void CmbClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbClass.SelectedItem is Class selectedClass && DpAttendanceDate.SelectedDate.HasValue)
            {
                await LoadAttendance(selectedClass.ClassID, DpAttendanceDate.SelectedDate.Value);
            }
        }

        private async void DpAttendanceDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CmbClass.SelectedItem is Class selectedClass && DpAttendanceDate.SelectedDate.HasValue)
            {
                await LoadAttendance(selectedClass.ClassID, DpAttendanceDate.SelectedDate.Value);
            }
        }

        private async Task LoadAttendance(int classId, DateTime date)
        {
            try
            {
                using var context = new QuranDbContext();
                var languageService = LanguageService.Instance;

                // Builds one row per enrolment. The Arabic name is used only when both Arabic
                // first and last names are non-empty; otherwise the Latin first and last names are
                // joined. Every row starts as present.
                var students = await context.ClassStudents
                    .Include(cs => cs.Student)
                    .Where(cs => cs.ClassID == classId)
                    .Select(cs => new AttendanceRecord
                    {
                        StudentID = cs.StudentID,
                        StudentName = !string.IsNullOrEmpty(cs.Student.FirstNameArabic) && !string.IsNullOrEmpty(cs.Student.LastNameArabic)
                            ? cs.Student.FirstNameArabic + " " + cs.Student.LastNameArabic
                            : cs.Student.FirstName + " " + cs.Student.LastName,
                        Status = languageService.GetString("StatusPresent")
                    })
                    .ToListAsync();

                // Check if there are any students in this class
                if (!students.Any())
                {
                    MessageBox.Show("لا يوجد طلاب في هذا الفصل. الرجاء إضافة طلاب أولاً.",
                        "تنبيه", MessageBoxButton.OK, MessageBoxImage.Information);
                    // An empty class clears the grid and sets all four counters to 0 instead of
                    // leaving the previous class's rows visible.
                    _currentAttendanceRecords = new List<AttendanceRecord>();
                    AttendanceDataGrid.ItemsSource = null;
                    UpdateStatistics(_currentAttendanceRecords);
                    return;
                }

                // Matches on the calendar day only, so a stored time of day does not prevent a
                // match.
                var attendances = await context.Attendances
                    .Where(a => a.ClassID == classId && a.AttendanceDate.Date == date.Date)
                    .ToListAsync();

                foreach (var student in students)
                {
                    // When a student has more than one stored row for the day, the first one
                    // returned wins.
                    var attendance = attendances.FirstOrDefault(a => a.StudentID == student.StudentID);
                    if (attendance != null)
                    {
                        // A stored row with a null status falls back to present.
                        student.Status = attendance.Status ?? languageService.GetString("StatusPresent");
                    }
                }

                _currentAttendanceRecords = students;
                // The grid gets a new ObservableCollection each load; its items are the same
                // objects as in _currentAttendanceRecords, so cell edits change both.
                AttendanceDataGrid.ItemsSource = new ObservableCollection<AttendanceRecord>(_currentAttendanceRecords);
                UpdateStatistics(_currentAttendanceRecords);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error loading attendance");
                var languageService = LanguageService.Instance;
                MessageBox.Show($"{languageService.GetString("Error")}: {ex.Message}",
                    languageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Counts rows whose Status equals each localized string exactly. For three rows marked
        /// present, present, absent, the counters read 2, 1, 0 and 0. A status outside the four
        /// strings is counted nowhere.
        /// </summary>
        private void UpdateStatistics(List<AttendanceRecord> records)
        {
            var languageService = LanguageService.Instance;
            var presentStatus = languageService.GetString("StatusPresent");
            var absentStatus = languageService.GetString("StatusAbsent");
            var excusedStatus = languageService.GetString("StatusExcused");
            var lateStatus = languageService.GetString("StatusLate");

            TxtPresent.Text = records.Count(r => r.Status == presentStatus).ToString();
            TxtAbsent.Text = records.Count(r => r.Status == absentStatus).ToString();
            TxtExcused.Text = records.Count(r => r.Status == excusedStatus).ToString();
            TxtLate.Text = records.Count(r => r.Status == lateStatus).ToString();
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var languageService = LanguageService.Instance;
            // Both a class and a date are required; otherwise a warning is shown and nothing is
            // written.
            if (CmbClass.SelectedItem is Class selectedClass && DpAttendanceDate.SelectedDate.HasValue)
            {
                try
                {
                    // Get the ItemsSource which should be ObservableCollection<AttendanceRecord>
                    if (AttendanceDataGrid.ItemsSource is not ObservableCollection<AttendanceRecord> records || !records.Any())
                    {
                        MessageBox.Show("لا يوجد سجلات حضور لحفظها. الرجاء تحميل الطلاب أولاً.",
                            "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    using var context = new QuranDbContext();
                    var date = DpAttendanceDate.SelectedDate.Value;

                    // Delete existing attendance records for this class and date
                    var existingAttendances = await context.Attendances
                        .Where(a => a.ClassID == selectedClass.ClassID && a.AttendanceDate.Date == date.Date)
                        .ToListAsync();
                    context.Attendances.RemoveRange(existingAttendances);

                    // Save current attendance records
                    foreach (var record in records)
                    {
                        // The stored date is the picker's value. The teacher recorded as marking
                        // attendance is the class's TeacherID, not whoever is using the page.
                        var attendance = new Attendance
                        {
                            StudentID = record.StudentID,
                            ClassID = selectedClass.ClassID,
                            AttendanceDate = date,
                            Status = record.Status,
                            MarkedByTeacherID = selectedClass.TeacherID
                        };
                        context.Attendances.Add(attendance);
                    }

                    await context.SaveChangesAsync();
                    MessageBox.Show("تم حفظ الحضور بنجاح! ✅", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Error saving attendance");
                    MessageBox.Show($"خطأ في حفظ الحضور: {ex.Message}",
                        "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار فصل وتاريخ أولاً.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reload status options with current language
                LoadStatusOptions();

                // Reload classes and data
                await LoadClasses();

                if (CmbClass.SelectedItem is Class selectedClass && DpAttendanceDate.SelectedDate.HasValue)
                {
                    await LoadAttendance(selectedClass.ClassID, DpAttendanceDate.SelectedDate.Value);
                }

                // LoadClasses and LoadAttendance catch their own errors, so this success message
                // also appears after a load that showed an error.
                MessageBox.Show("تم التحديث بنجاح! ✅", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error refreshing attendance page");
                MessageBox.Show($"خطأ في التحديث: {ex.Message}",
                    "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();
                
                // Loads every stored attendance row with its student and class, not only the
                // selected class. The selected date is passed, possibly null, to PrintService.
                var attendances = await context.Attendances
                    .Include(a => a.Student)
                    .Include(a => a.Class)
                    .ToListAsync();

                var selectedDate = DpAttendanceDate.SelectedDate;
                var document = await PrintService.CreateAttendanceListDocument(attendances, selectedDate);
                
                var previewDialog = new Views.Dialogs.PrintPreviewDialog(document);
                // ShowDialog blocks until the preview window is closed.
                previewDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error printing attendance list");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports only when the grid holds a non-empty collection; a null or empty grid
                // shows a warning instead.
                if (AttendanceDataGrid.ItemsSource is not ObservableCollection<AttendanceRecord> records || 
                    records?.ToList() is not List<AttendanceRecord> attendanceList || 
                    !attendanceList.Any())
                {
                    MessageBox.Show("لا يوجد سجلات حضور للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var selectedClass = CmbClass.SelectedItem as Class;
                // Uses the class's Arabic name in the file name, with a fixed fallback when no
                // class is selected or that name is null.
                var className = selectedClass?.ClassNameArabic ?? "الفصل";

                var headers = new[] { "رقم الطالب", "اسم الطالب", "الحالة" };

                // Each CSV row has three columns, matching the headers: student ID, name and
                // status, with null text written as empty.
                var data = attendanceList.Select(r => new[]
                {
                    r.StudentID.ToString(),
                    r.StudentName ?? "",
                    r.Status ?? ""
                }).ToList();

                // The file name is a fixed prefix, the class name and the selected day as
                // yyyy-MM-dd, falling back to today when no date is picked.
                CsvExportHelper.ExportToCsv(headers, data, $"حضور_{className}_{DpAttendanceDate.SelectedDate?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd")}");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error exporting attendance to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Grid row for one student. Only Status raises change notification, since it is the only
    /// column edited in place; changing StudentID or StudentName after binding does not refresh the
    /// grid.
    /// </summary>
    public class AttendanceRecord : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public int StudentID { get; set; }
        public string StudentName { get; set; } = string.Empty;

        private string _status = string.Empty;
        public string Status
        {
            get => _status;
            set
            {
                // Notifies only on a real change, so assigning the same status does not raise
                // PropertyChanged.
                if (_status != value)
                {
                    _status = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
                }
            }
        }
    }
}
