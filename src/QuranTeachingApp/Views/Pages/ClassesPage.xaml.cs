/*
 * Shows the classes table in a grid, filtered by a search box, and lets the user add, edit,
 * delete, print and export classes and manage a class's students. Every database access opens its
 * own short-lived QuranDbContext, so grid rows are detached objects, and edits and deletes work
 * through fresh lookups by ClassID. Any action that changes data reloads the grid through
 * LoadClasses. LoadClasses also runs on page load, on refresh and on every search keystroke, and
 * _loadVersion lets only the last load started fill the grid. CSV export reads back the rows the
 * grid currently shows, so it follows the active search filter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;

namespace QuranTeachingApp.Views.Pages
{
    /// <summary>
    /// Interaction logic for ClassesPage.xaml
    /// </summary>
    public partial class ClassesPage : Page
    {
        /// <summary>
        /// Counts the loads started, so that only the latest one fills the grid.
        /// </summary>
        private int _loadVersion;

        public ClassesPage()
        {
            InitializeComponent();
            Loaded += ClassesPage_Loaded;
        }

        private async void ClassesPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadClasses();
        }

        /// <summary>
        /// Builds a query over all classes with their teacher attached, narrows it by name when
        /// search text is given, and orders it by ClassID; empty or whitespace-only text returns
        /// every class. The version is taken before the first await and compared after it. Example:
        /// typing "a" then "ab" starts loads 1 and 2; if load 1 finishes last, 1 != 2 and its rows
        /// are discarded.
        /// </summary>
        private async Task LoadClasses(string searchText = "")
        {
            var version = ++_loadVersion;
            try
            {
                using var context = new QuranDbContext();

                // Teacher is included so the rows still carry Teacher.FullName for the CSV export
                // after this context has been disposed.
                var query = context.Classes
                    .Include(c => c.Teacher)
                    .AsQueryable();

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // A class matches when either of its two name columns contains the text, and
                    // the database query does the matching.
                    query = query.Where(c =>
                        c.ClassName.Contains(searchText) ||
                        c.ClassNameArabic.Contains(searchText));
                }

                var classes = await query.OrderBy(c => c.ClassID).ToListAsync();
                // A load started later has the newer search text, so this one's rows are dropped.
                if (version != _loadVersion) return;
                ClassesDataGrid.ItemsSource = classes;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error loading classes");
                var languageService = LanguageService.Instance;
                MessageBox.Show(
                    languageService.GetString("Error") + ": " + ex.Message,
                    languageService.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ClassDialog();
            // The grid is reloaded only when the dialog returns true; cancelling leaves the grid
            // as it is.
            if (dialog.ShowDialog() == true)
            {
                await LoadClasses();
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (ClassesDataGrid.SelectedItem is Class selectedClass)
            {
                // The selected grid object goes to the dialog, but the page then reloads from the
                // database rather than relying on that object.
                var dialog = new ClassDialog(selectedClass);
                if (dialog.ShowDialog() == true)
                {
                    await LoadClasses();
                }
            }
        }

        private async void BtnManageStudents_Click(object sender, RoutedEventArgs e)
        {
            if (ClassesDataGrid.SelectedItem is Class selectedClass)
            {
                using var context = new QuranDbContext();
                // Fetches the class again, with its Teacher, because the grid row came from a
                // context that LoadClasses has already disposed. This context stays open while the
                // dialog runs, since the using declaration disposes it only at the end of the
                // method.
                var classToManage = await context.Classes
                    .Include(c => c.Teacher)
                    .FirstOrDefaultAsync(c => c.ClassID == selectedClass.ClassID);

                // The class may have been deleted since the grid was loaded, and then no dialog is
                // shown.
                if (classToManage != null)
                {
                    var dialog = new ManageClassStudentsDialog(classToManage);
                    dialog.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار فصل من الجدول أولاً", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (ClassesDataGrid.SelectedItem is Class selectedClass)
            {
                var languageService = LanguageService.Instance;
                var result = MessageBox.Show(
                    $"{languageService.GetString("DeleteClass")}: {selectedClass.ClassName}?",
                    languageService.GetString("ConfirmDelete"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // Looks the class up by key in a new context instead of removing the grid
                        // object, which no context tracks.
                        var classToDelete = await context.Classes.FindAsync(selectedClass.ClassID);

                        // If the class is already gone from the database, the delete is skipped
                        // silently and the grid is not reloaded.
                        if (classToDelete != null)
                        {
                            context.Classes.Remove(classToDelete);
                            await context.SaveChangesAsync();
                            await LoadClasses();
                        }
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "Error deleting class");
                        MessageBox.Show(
                            languageService.GetString("Error") + ": " + ex.Message,
                            languageService.GetString("Error"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing a non-empty box raises TextChanged, which starts its own load with empty
            // text. The call below then becomes the latest load, so the version check keeps only
            // its result.
            SearchTextBox.Text = string.Empty;
            await LoadClasses();
        }

        /// <summary>
        /// Runs a database query on every keystroke; loads that overlap can finish out of order,
        /// and only the last one started sets the grid.
        /// </summary>
        private async void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            await LoadClasses(SearchTextBox.Text);
        }

        private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();
                // Loads every class for printing, ignoring the search filter, with both teacher
                // and student links included.
                var classes = await context.Classes
                    .Include(c => c.Teacher)
                    .Include(c => c.ClassStudents)
                    .ToListAsync();

                var document = await PrintService.CreateClassListDocument(classes);
                var preview = new Dialogs.PrintPreviewDialog(document);
                preview.ShowDialog();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error printing classes list");
                MessageBox.Show("خطأ في الطباعة: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the rows straight from the grid, so only what the current search shows is
                // exported; any other IEnumerable<Class> source is copied into a list.
                var classes = ClassesDataGrid.ItemsSource as List<Class> ?? (ClassesDataGrid.ItemsSource as IEnumerable<Class>)?.ToList();
                if (classes == null || !classes.Any())
                {
                    MessageBox.Show("لا يوجد فصول للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var headers = new[] { "الرقم", "اسم الفصل", "اسم الفصل بالعربي", "المعلم", "الحد الأقصى للطلاب", "الجدول", "نشط" };
                // Each class becomes one row in header order: null text becomes an empty cell, and
                // IsActive becomes one of two fixed labels.
                var data = classes.Select(c => new[]
                {
                    c.ClassID.ToString(),
                    c.ClassName ?? "",
                    c.ClassNameArabic ?? "",
                    c.Teacher?.FullName ?? "",
                    c.MaxStudents.ToString(),
                    c.Schedule ?? "",
                    c.IsActive ? "نشط" : "غير نشط"
                }).ToList();

                CsvExportHelper.ExportToCsv(headers, data, "قائمة_الفصول");
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error exporting classes to CSV");
                MessageBox.Show("خطأ في التصدير: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
