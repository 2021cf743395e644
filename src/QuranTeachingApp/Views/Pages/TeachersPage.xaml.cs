/*
 * Lists teachers in a grid and handles adding, editing, deleting, searching, printing and CSV
 * export, each opening its own QuranDbContext. LoadTeachers rebinds the grid with all teachers
 * ordered by TeacherID and runs after each confirmed add, edit or delete. Each change to the
 * search text replaces the grid contents with a filtered query. CSV export writes whatever the
 * grid holds at that moment, so it follows the search. The list printout queries active teachers
 * separately, and a single card is printed from a row button's teacher ID or from the grid
 * selection.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuranTeachingApp.Views.Dialogs;

namespace QuranTeachingApp.Views.Pages
{
    public partial class TeachersPage : Page
    {
        public TeachersPage()
        {
            // If InitializeComponent throws, the error is logged and shown instead of leaving the
            // constructor. Loaded is then not hooked, so no initial load runs.
            try
            {
                InitializeComponent();
                Loaded += TeachersPage_Loaded;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in TeachersPage constructor");
                MessageBox.Show($"Error loading Teachers page: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void TeachersPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadTeachers();
        }

        private async Task LoadTeachers()
        {
            try
            {
                using var context = new QuranDbContext();
                
                // The rows are read without tracking, so the grid holds detached Teacher objects
                // that other handlers pass to dialogs or to a new context.
                var teachers = await context.Teachers
                    .AsNoTracking()
                    .OrderBy(t => t.TeacherID)
                    .ToListAsync();

                // The old list is unbound before the new one is assigned.
                TeachersDataGrid.ItemsSource = null;
                TeachersDataGrid.ItemsSource = teachers;
            }
            catch (Exception ex)
            {
                // LoadTeachers reports its own errors, so a caller can discard its task without
                // losing them.
                Log.Error(ex, "Error loading teachers");
                MessageBox.Show($"Error: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new TeacherDialog();
            if (dialog.ShowDialog() == true)
            {
                // The task is discarded rather than awaited. LoadTeachers catches its own
                // exceptions, so none go unobserved.
                _ = LoadTeachers();
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (TeachersDataGrid.SelectedItem is Teacher teacher)
            {
                var dialog = new TeacherDialog(teacher);
                if (dialog.ShowDialog() == true)
                {
                    await LoadTeachers();
                }
            }
            else
            {
                // The prompt text here comes from LanguageService lookups by key.
                var lang = LanguageService.Instance;
                MessageBox.Show(lang.GetString("SelectTeacher"), lang.GetString("Info"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadTeachers();
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (TeachersDataGrid.SelectedItem is Teacher teacher)
            {
                if (MessageBox.Show($"هل أنت متأكد من حذف المعلم: {teacher.FullName}؟", 
                    "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // The detached grid object is attached to this new context by Remove in
                        // the Deleted state, and SaveChangesAsync deletes its row by key. The grid
                        // reloads before the success message. Any failure, such as a database
                        // constraint, is reported without a reload.
                        context.Teachers.Remove(teacher);
                        await context.SaveChangesAsync();
                        await LoadTeachers();
                        MessageBox.Show("تم حذف المعلم بنجاح", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting teacher");
                        MessageBox.Show($"خطأ في حذف المعلم: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار معلم للحذف", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();
                // The search text and the Latin name and email fields are lowercased so the match
                // ignores case. Arabic names and phone are compared as typed, and null checks skip
                // empty optional fields. Empty text matches every teacher, in TeacherID order.
                var searchText = SearchTextBox.Text.ToLower();
                
                var teachers = await context.Teachers
                    .Where(t => string.IsNullOrEmpty(searchText) ||
                        t.FirstName.ToLower().Contains(searchText) ||
                        t.LastName.ToLower().Contains(searchText) ||
                        (t.FirstNameArabic != null && t.FirstNameArabic.Contains(searchText)) ||
                        (t.LastNameArabic != null && t.LastNameArabic.Contains(searchText)) ||
                        (t.Email != null && t.Email.ToLower().Contains(searchText)) ||
                        (t.Phone != null && t.Phone.Contains(searchText)))
                    .OrderBy(t => t.TeacherID)
                    .ToListAsync();

                TeachersDataGrid.ItemsSource = teachers;
            }
            catch (Exception ex)
            {
                // Search errors are only logged, so typing raises no message box and the grid
                // keeps its last results.
                Log.Error(ex, "Error searching teachers");
            }
        }

        private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();
                // Only active teachers are printed, whatever the search or grid shows.
                var teachers = await context.Teachers.Where(t => t.IsActive).ToListAsync();
                var doc = await PrintService.CreateTeacherListDocument(teachers);
                new PrintPreviewDialog(doc).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing teachers list");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An active search limits the export to the matching teachers shown in the grid.
                var teachers = TeachersDataGrid.ItemsSource as List<Teacher> 
                    ?? (TeachersDataGrid.ItemsSource as IEnumerable<Teacher>)?.ToList();
                if (teachers == null || !teachers.Any())
                {
                    MessageBox.Show("لا يوجد معلمين للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var headers = new[] { "الرقم", "الاسم", "الاسم العربي", "التخصص", "الهاتف", "البريد الإلكتروني", "نشط" };
                // The Arabic name joins its parts and is trimmed, so one missing part leaves the
                // other and two give an empty cell. Specialization prefers the Arabic text, then
                // the plain one. IsActive becomes an Arabic active or inactive label.
                var data = teachers.Select(t => new[]
                {
                    t.TeacherID.ToString(),
                    t.FullName ?? "",
                    $"{t.FirstNameArabic} {t.LastNameArabic}".Trim(),
                    t.SpecializationArabic ?? t.Specialization ?? "",
                    t.Phone ?? "",
                    t.Email ?? "",
                    t.IsActive ? "نشط" : "غير نشط"
                }).ToList();

                CsvExportHelper.ExportToCsv(headers, data, "قائمة_المعلمين");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting teachers to CSV");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnPrintTeacher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Teacher? teacher = null;
                // A row button holding an int ID in its Tag takes precedence and reloads that
                // teacher from the database. Otherwise, the selected grid row is used. FindAsync
                // returns null for an unknown ID, which leads to the selection warning.
                if (sender is Button btn && btn.Tag is int teacherId)
                {
                    using var context = new QuranDbContext();
                    teacher = await context.Teachers.FindAsync(teacherId);
                }
                else if (TeachersDataGrid.SelectedItem is Teacher selectedTeacher)
                {
                    teacher = selectedTeacher;
                }

                if (teacher != null)
                {
                    var doc = await PrintService.CreateTeacherCardDocument(teacher);
                    new PrintPreviewDialog(doc).ShowDialog();
                }
                else
                {
                    MessageBox.Show("الرجاء اختيار معلم للطباعة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing teacher card");
                MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
