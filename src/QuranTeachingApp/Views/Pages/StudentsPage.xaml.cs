/*
 * Shows students in a grid and lets the user search, add, edit, delete, print and export them.
 * Every refresh goes through LoadStudents, which queries a fresh context, filters it when search
 * text is given, and sets the grid's ItemsSource. The add, edit, delete, refresh and search
 * handlers all end by calling it. A version counter ensures that when several loads overlap, only
 * the one started last writes to the grid. Printing and CSV export read back the rows the grid
 * currently holds, so they follow the active filter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;
using Serilog;

namespace QuranTeachingApp.Views.Pages
{
    public partial class StudentsPage : Page
    {
        private readonly LanguageService _languageService;
        /// <summary>
        /// Counts the loads started, so that only the latest one fills the grid.
        /// </summary>
        private int _loadVersion;

        public StudentsPage()
        {
            InitializeComponent();
            _languageService = LanguageService.Instance;

            // The first load runs when the page is loaded, not in the constructor, and its errors
            // are caught in that handler.
            Loaded += StudentsPage_Loaded;
        }

        private async void StudentsPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await LoadStudents();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in StudentsPage_Loaded");
                MessageBox.Show($"Error loading students page: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task LoadStudents(string searchText = "")
        {
            // The counter is bumped before the first await, so calls get numbers in start order.
            // E.g. typing "ab" starts loads 1 and 2; if load 1 finishes last, it sees 2 and
            // discards its rows.
            var version = ++_loadVersion;
            try
            {
                // Add a small delay to ensure UI is ready
                await Task.Delay(10);

                // Each load uses its own context, disposed when the method ends, so the Student
                // objects in the grid are not tracked. The dialog and the delete handler re-fetch
                // by ID for that reason.
                using var context = new QuranDbContext();
                var query = context.Students.AsQueryable();

                // Empty or whitespace-only text loads every student.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // A row matches when any of these six fields contains the text; the filter is
                    // part of the database query.
                    query = query.Where(s =>
                        s.FirstName.Contains(searchText) ||
                        s.LastName.Contains(searchText) ||
                        s.FirstNameArabic.Contains(searchText) ||
                        s.LastNameArabic.Contains(searchText) ||
                        s.ParentName.Contains(searchText) ||
                        s.ParentPhone.Contains(searchText));
                }

                // Sorting by ID keeps the row order the same across reloads.
                var students = await query.OrderBy(s => s.StudentID).ToListAsync();
                // A load started later has the newer search text, so this one's rows are dropped.
                if (version != _loadVersion) return;
                StudentsDataGrid.ItemsSource = students;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading students");
                // The version check only guards the success path, so a superseded load that fails
                // still shows its error.
                MessageBox.Show($"{_languageService.GetString("MsgError")}: {ex.Message}", 
                    _languageService.GetString("MsgError"), 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error);
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new StudentDialog();
            if (dialog.ShowDialog() == true)
            {
                // Not awaited; errors are handled inside LoadStudents. No search text is passed,
                // so the grid lists all students even if the search box still holds text.
                _ = LoadStudents();
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is selected.
            if (StudentsDataGrid.SelectedItem is Student student)
            {
                // The dialog saves a re-fetched copy, so the grid row only shows the edits after
                // the reload.
                var dialog = new StudentDialog(student);
                if (dialog.ShowDialog() == true)
                {
                    _ = LoadStudents();
                }
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (StudentsDataGrid.SelectedItem is Student student)
            {
                var result = MessageBox.Show(
                    _languageService.GetString("MsgDeleteConfirm"),
                    _languageService.GetString("BtnDelete"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // The row is fetched by ID in this context because the grid's object is
                        // not tracked by it. If the row is already gone, nothing is removed and no
                        // message appears.
                        var studentToDelete = await context.Students.FindAsync(student.StudentID);
                        if (studentToDelete != null)
                        {
                            context.Students.Remove(studentToDelete);
                            await context.SaveChangesAsync();
                            MessageBox.Show(_languageService.GetString("MsgDeleteSuccess"), 
                                _languageService.GetString("BtnDelete"), 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Information);
                            // Reloads without a filter, as after add and edit.
                            await LoadStudents();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting student");
                        MessageBox.Show($"{_languageService.GetString("MsgError")}: {ex.Message}", 
                            _languageService.GetString("MsgError"), 
                            MessageBoxButton.OK, 
                            MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // If the box held text, clearing it raises TextChanged, which starts its own load. The
            // call below starts another, and the version counter lets only this later one fill the
            // grid.
            SearchTextBox.Text = string.Empty;
            await LoadStudents();
        }

        private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs a query on every keystroke; loads may finish out of order, and only the last one
            // started sets the grid.
            await LoadStudents(SearchTextBox.Text);
        }

        private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoadStudents assigns a List, so the first cast normally succeeds; the second
                // branch copies any other Student sequence into a list.
                var students = StudentsDataGrid.ItemsSource as List<Student> 
                    ?? (StudentsDataGrid.ItemsSource as IEnumerable<Student>)?.ToList();

                if (students == null || !students.Any())
                {
                    MessageBox.Show("لا يوجد طلاب للطباعة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Prints the rows currently in the grid, which reflect the last search.
                var document = await PrintService.CreateStudentListDocument(students);
                var printDialog = new PrintPreviewDialog(document);
                printDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing student list");
                MessageBox.Show($"خطأ في طباعة القائمة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var students = StudentsDataGrid.ItemsSource as List<Student>
                    ?? (StudentsDataGrid.ItemsSource as IEnumerable<Student>)?.ToList();

                if (students == null || !students.Any())
                {
                    MessageBox.Show("لا يوجد طلاب للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Eight columns; each row built below must keep the same order.
                var headers = new[] { "الرقم", "الاسم", "الاسم العربي", "الجنس", "المستوى", "ولي الأمر", "الهاتف", "نشط" };
                // "Male" and "Female" become Arabic words, any other gender passes through
                // unchanged, null becomes empty, and IsActive becomes an active or inactive label.
                var data = students.Select(s => new[]
                {
                    s.StudentID.ToString(),
                    s.FullName ?? "",
                    s.FullNameArabic ?? "",
                    s.Gender == "Male" ? "ذكر" : s.Gender == "Female" ? "أنثى" : s.Gender ?? "",
                    s.CurrentLevel ?? "",
                    s.ParentName ?? "",
                    s.ParentPhone ?? "",
                    s.IsActive ? "نشط" : "غير نشط"
                }).ToList();

                // The last argument is the base file name passed to CsvExportHelper.
                CsvExportHelper.ExportToCsv(headers, data, "قائمة_الطلاب");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting students to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnPrintStudent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row's print button carries its Student in Tag; a click without one does
                // nothing.
                if (sender is Button button && button.Tag is Student student)
                {
                    var document = await PrintService.CreateStudentCardDocument(student);
                    var printDialog = new PrintPreviewDialog(document);
                    printDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing student card");
                MessageBox.Show($"خطأ في طباعة بطاقة الطالب: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
