/*
 * Lists the lessons of one active class at a time and lets the user add, edit, delete, print and
 * export them. On load, the class combo box is filled with active classes sorted by name and the
 * first one is selected. CmbClass_SelectionChanged then loads that class's lessons, newest first,
 * into the grid. Each database access opens its own short-lived QuranDbContext, so grid rows are
 * detached objects. Changes go through dialogs or a fresh context, and the grid is then reloaded
 * for the currently selected class.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;

namespace QuranTeachingApp.Views.Pages;

public partial class LessonsPage : Page
{
    public LessonsPage()
    {
        InitializeComponent();
        // Loading waits for the Loaded event so the query runs after the controls exist. The
        // handler runs again each time the page is loaded, which repeats the query.
        Loaded += LessonsPage_Loaded;
    }

    private async void LessonsPage_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadClasses();
    }

    private async Task LoadClasses()
    {
        try
        {
            using var context = new QuranDbContext();
            var classes = await context.Classes
                .Where(c => c.IsActive)
                .OrderBy(c => c.ClassName)
                .ToListAsync();

            CmbClass.ItemsSource = classes;
            // With no active classes, no selection is made, so the grid keeps whatever it last
            // showed.
            if (classes.Any())
            {
                // Changing the selection to the first class is what makes the lessons load through
                // the selection handler.
                CmbClass.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error loading classes");
            var lang = LanguageService.Instance;
            MessageBox.Show($"{lang.GetString("Error")}: {ex.Message}", lang.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void CmbClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedItem is null when the list is empty or its items are being replaced, and the
        // pattern check then skips loading.
        if (CmbClass.SelectedItem is Class selectedClass)
        {
            await LoadLessons(selectedClass.ClassID);
        }
    }

    private async Task LoadLessons(int classId)
    {
        try
        {
            using var context = new QuranDbContext();
            // Class and Teacher are included because the context is disposed when this method
            // returns. Navigation properties must therefore be loaded now for the grid bindings
            // and the CSV export.
            var lessons = await context.Lessons
                .Include(l => l.Class)
                .Include(l => l.Teacher)
                .Where(l => l.ClassID == classId)
                .OrderByDescending(l => l.LessonDate)
                .ToListAsync();

            LessonsDataGrid.ItemsSource = lessons;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error loading lessons");
            var lang = LanguageService.Instance;
            MessageBox.Show($"{lang.GetString("Error")}: {ex.Message}", lang.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        int? selectedClassId = null;
        if (CmbClass.SelectedItem is Class selectedClass)
        {
            selectedClassId = selectedClass.ClassID;
        }
        
        var dialog = new LessonDialog(selectedClassId);
        // A lesson added while no class is selected is not reloaded, because there is no class to
        // filter by.
        if (dialog.ShowDialog() == true && selectedClassId.HasValue)
        {
            await LoadLessons(selectedClassId.Value);
        }
    }

    private async void BtnEdit_Click(object sender, RoutedEventArgs e)
    {
        if (LessonsDataGrid.SelectedItem is Lesson lesson)
        {
            var dialog = new LessonDialog(lesson);
            if (dialog.ShowDialog() == true)
            {
                // The grid is reloaded for the selected class, not the lesson's ClassID. A lesson
                // the dialog moved to another class therefore drops out of the grid.
                if (CmbClass.SelectedItem is Class selectedClass)
                {
                    await LoadLessons(selectedClass.ClassID);
                }
            }
        }
    }

    private async void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
        var lang = LanguageService.Instance;
        if (LessonsDataGrid.SelectedItem is Lesson lesson)
        {
            var result = MessageBox.Show($"{lang.GetString("DeleteLesson")}: {lesson.SurahName}?", lang.GetString("ConfirmDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    using var context = new QuranDbContext();
                    // The row is looked up by key in a fresh context. If it no longer exists,
                    // FindAsync returns null and nothing is removed or reloaded.
                    var lessonToDelete = await context.Lessons.FindAsync(lesson.LessonID);
                    if (lessonToDelete != null)
                    {
                        context.Lessons.Remove(lessonToDelete);
                        await context.SaveChangesAsync();
                        
                        if (CmbClass.SelectedItem is Class selectedClass)
                        {
                            await LoadLessons(selectedClass.ClassID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Error deleting lesson");
                    MessageBox.Show($"{lang.GetString("Error")}: {ex.Message}", lang.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }

    private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
    {
        await LoadClasses();
    }

    private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            using var context = new QuranDbContext();
            // Unlike the grid query, this one has no class filter or ordering, so the printed list
            // covers lessons of every class.
            var lessons = await context.Lessons
                .Include(l => l.Class)
                .Include(l => l.Teacher)
                .ToListAsync();

            var document = await PrintService.CreateLessonListDocument(lessons);
            new PrintPreviewDialog(document).ShowDialog();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error printing lessons list");
            MessageBox.Show($"خطأ في الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // LoadLessons sets ItemsSource to a List<Lesson>, which the first cast recovers.
            // Another IEnumerable<Lesson> is copied into a list instead. Any other source gives
            // null and triggers the warning.
            var lessons = LessonsDataGrid.ItemsSource as List<Lesson> ?? (LessonsDataGrid.ItemsSource as IEnumerable<Lesson>)?.ToList();
            if (lessons == null || !lessons.Any())
            {
                MessageBox.Show("لا يوجد دروس للتصدير", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            var selectedClass = CmbClass.SelectedItem as Class;
            // The fallback text is used only for the file name when no class is selected.
            var className = selectedClass?.ClassNameArabic ?? "الفصل";
            
            var headers = new[] { "الرقم", "التاريخ", "الفصل", "السورة", "السورة بالعربي", 
                                 "النوع", "المدة", "ملاحظات" };
                                 
            // Each row is eight strings in the same order as the headers, with nulls turned into
            // empty strings. For example, a lesson with a null LessonTypeArabic and a LessonType
            // of "Review" gets "Review" in the type column. A lesson with a null Duration gets an
            // empty cell.
            var data = lessons.Select(l => new[]
            {
                l.LessonID.ToString(),
                l.LessonDate.ToString("yyyy-MM-dd"),
                l.Class?.ClassNameArabic ?? l.Class?.ClassName ?? "",
                l.SurahName ?? "",
                l.SurahNameArabic ?? "",
                l.LessonTypeArabic ?? l.LessonType ?? "",
                l.Duration?.ToString() ?? "",
                l.Notes ?? ""
            }).ToList();
            
            // The file name is a fixed prefix joined to the class name, so exports of different
            // classes get distinct default names.
            CsvExportHelper.ExportToCsv(headers, data, $"دروس_{className}");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error exporting lessons to CSV");
            MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
