/*
 * Shows one student's memorization records in a grid with summary figures, and lets the user add,
 * edit, delete, print and export them. When the page loads, the student combo box is filled with
 * active students, and the first one is selected. That selection raises SelectionChanged, which
 * queries the student's records and recomputes the summary text. The add, edit and delete handlers
 * reload the same student's list after a dialog returns true or a delete succeeds. Each database
 * operation opens and disposes its own QuranDbContext, so the objects in the grid outlive the
 * context that loaded them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;

namespace QuranTeachingApp.Views.Pages;

public partial class MemorizationPage : Page
{
    public MemorizationPage()
    {
        InitializeComponent();
        // Loading waits for the Loaded event because the async query cannot be awaited in the
        // constructor.
        Loaded += MemorizationPage_Loaded;
    }

    /// <summary>
    /// This is async void because it is an event handler, and LoadStudents already catches its own
    /// exceptions.
    /// </summary>
    private async void MemorizationPage_Loaded(object sender, RoutedEventArgs e)
    {
        await LoadStudents();
    }

    private async Task LoadStudents()
    {
        try
        {
            using var context = new QuranDbContext();
            // Only active students are listed, sorted by first name.
            var students = await context.Students
                .Where(s => s.IsActive)
                .OrderBy(s => s.FirstName)
                .ToListAsync();

            CmbStudent.ItemsSource = students;
            if (students.Any())
            {
                // Setting index 0 fires CmbStudent_SelectionChanged, which loads that student's
                // progress. With no students nothing is selected and the grid is not reloaded.
                CmbStudent.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, with no message, so the combo box stays empty or
            // unchanged.
            Log.Error(ex, "Error loading students");
        }
    }

    private async void CmbStudent_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The pattern check skips the event when the selection is cleared, for example while
        // ItemsSource is being replaced.
        if (CmbStudent.SelectedItem is Student student)
        {
            await LoadMemorizationProgress(student.StudentID);
        }
    }

    private async Task LoadMemorizationProgress(int studentId)
    {
        try
        {
            using var context = new QuranDbContext();
            var progressList = await context.MemorizationProgresses
                .Where(m => m.StudentID == studentId)
                .OrderByDescending(m => m.StartDate)
                .ToListAsync();

            MemorizationDataGrid.ItemsSource = progressList;

            // Update statistics
            int totalCompleted = progressList.Where(p => p.Status == "Completed").Count();
            // Status matching is exact and case-sensitive. Records with any other status count
            // toward neither total, but they still count in progressList.Count and in the average.
            int totalInProgress = progressList.Where(p => p.Status == "InProgress").Count();
            // Average throws on an empty sequence, hence the Any guard. For example, percentages
            // 40, 60 and 100 give 66.7.
            double averageProgress = progressList.Any() ? (double)progressList.Average(p => p.CompletionPercentage) : 0;

            var langSvc = LanguageService.Instance;
            // The labels' names differ from their contents: TxtTotalPages shows the in-progress
            // count and TxtQuality the total record count.
            TxtTotalSurahs.Text = $"{totalCompleted}/114";
            TxtTotalPages.Text = $"{totalInProgress} {langSvc.GetString("MemorizationInProgress")}";
            TxtProgress.Text = $"{averageProgress:F1}%";
            TxtQuality.Text = $"{progressList.Count} {langSvc.GetString("MemorizationSurahs")}";
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error loading memorization progress");
            var langSvc = LanguageService.Instance;
            // Unlike LoadStudents, errors here are also shown to the user, with a localized title.
            MessageBox.Show(langSvc.GetString("Error") + ": " + ex.Message, langSvc.GetString("Error"), 
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnAddProgress_Click(object sender, RoutedEventArgs e)
    {
        var langSvc = LanguageService.Instance;
        if (CmbStudent.SelectedItem is Student student)
        {
            var dialog = new QuranTeachingApp.Views.Dialogs.MemorizationProgressDialog(student.StudentID);
            if (dialog.ShowDialog() == true)
            {
                // Only a true dialog result triggers a reload. The call is not awaited, so the
                // handler returns before the grid refreshes.
                LoadMemorizationProgress(student.StudentID);
            }
        }
        else
        {
            // Without a selected student, the add is refused with a warning.
            MessageBox.Show(langSvc.GetString("SelectStudent"), langSvc.GetString("NoStudentSelected"), 
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void BtnViewDetails_Click(object sender, RoutedEventArgs e)
    {
        // Both a grid row and a student must be selected, and the combo box's student ID is what
        // the dialog receives.
        if (MemorizationDataGrid.SelectedItem is MemorizationProgress progress &&
            CmbStudent.SelectedItem is Student student)
        {
            var dialog = new QuranTeachingApp.Views.Dialogs.MemorizationProgressDialog(student.StudentID, progress);
            if (dialog.ShowDialog() == true)
            {
                LoadMemorizationProgress(student.StudentID);
            }
        }
        else
        {
            MessageBox.Show("الرجاء اختيار سجل من الجدول", "تنبيه", 
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private async void BtnDeleteProgress_Click(object sender, RoutedEventArgs e)
    {
        if (MemorizationDataGrid.SelectedItem is MemorizationProgress progress &&
            CmbStudent.SelectedItem is Student student)
        {
            // The confirmation names the record by its Arabic surah name.
            var result = MessageBox.Show("هل أنت متأكد من حذف سجل حفظ سورة " + progress.SurahNameArabic + "؟", 
                "تأكيد الحذف", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    using var context = new QuranDbContext();
                    // The record is fetched again by ProgressID in a new context, because the grid
                    // row's object came from a disposed one. If the record no longer exists,
                    // nothing is removed and no message appears.
                    var dbProgress = await context.MemorizationProgresses.FindAsync(progress.ProgressID);
                    if (dbProgress != null)
                    {
                        context.MemorizationProgresses.Remove(dbProgress);
                        await context.SaveChangesAsync();
                        
                        MessageBox.Show("تم الحذف بنجاح", "نجح", 
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        // This reload is awaited, after the success message is closed.
                        await LoadMemorizationProgress(student.StudentID);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error deleting memorization progress");
                    MessageBox.Show("خطأ في الحذف: " + ex.Message, "خطأ", 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        else
        {
            MessageBox.Show("الرجاء اختيار سجل من الجدول", "تنبيه", 
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
    {
        // Refresh reloads the students, which resets the selection to the first student instead of
        // keeping the current one.
        await LoadStudents();
    }

    private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            using var context = new QuranDbContext();
            // Printing covers every student's records, not just the grid, and Include loads each
            // record's Student with it.
            var progressList = await context.MemorizationProgresses
                .Include(p => p.Student)
                .ToListAsync();

            var document = await PrintService.CreateMemorizationListDocument(progressList);
            var previewDialog = new Views.Dialogs.PrintPreviewDialog(document);
            // The preview is modal, so this handler stays suspended until the dialog closes.
            previewDialog.ShowDialog();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error printing memorization list");
            MessageBox.Show("خطأ في الطباعة: " + ex.Message, "خطأ", 
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnExportCsv_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Exporting uses what the grid shows, which is the current student's list. ItemsSource
            // is cast to List first, then enumerated as a fallback, and is null if it holds
            // another type.
            var items = MemorizationDataGrid.ItemsSource as List<MemorizationProgress>
                ?? (MemorizationDataGrid.ItemsSource as IEnumerable<MemorizationProgress>)?.ToList();
            if (items == null || !items.Any())
            {
                MessageBox.Show("لا يوجد سجلات حفظ للتصدير", "تنبيه",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A fixed default name is used when no student is selected, and the name becomes part
            // of the export file name.
            string studentName = (CmbStudent.SelectedItem as Student)?.FullNameArabic ?? "الطالب";

            string[] headers = { "رقم السورة", "السورة", "السورة بالعربي", "رقم الجزء", "الآيات المحفوظة", "نسبة الإنجاز", "الحالة", "تاريخ البدء" };
            // Each row's values follow the header order. Null strings become empty, the percentage
            // gets a % suffix, and the start date is formatted as yyyy-MM-dd.
            var rows = items.Select(p => new string[]
            {
                p.SurahNumber.ToString(),
                p.SurahName ?? "",
                p.SurahNameArabic ?? "",
                p.JuzNumber.ToString(),
                p.AyahsMemorized ?? "",
                $"{p.CompletionPercentage}%",
                p.Status ?? "",
                p.StartDate.ToString("yyyy-MM-dd")
            }).ToList();

            CsvExportHelper.ExportToCsv(headers, rows, "حفظ_" + studentName);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error exporting memorization to CSV");
            MessageBox.Show("خطأ في التصدير: " + ex.Message, "خطأ",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
