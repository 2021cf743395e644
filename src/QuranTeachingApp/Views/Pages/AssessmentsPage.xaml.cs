/*
 * Lists every assessment in a grid and lets the user add or edit one through AssessmentDialog,
 * refresh the list, or print it. Each change reloads the whole list with a new context, and only
 * when the dialog closes with true; a cancelled dialog leaves the grid as it was. Errors from
 * loading or printing are logged and then shown in a message box.
 */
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
    public partial class AssessmentsPage : Page
    {
        public AssessmentsPage()
        {
            InitializeComponent();
            Loaded += AssessmentsPage_Loaded;
        }

        private async void AssessmentsPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadAssessments();
        }

        /// <summary>
        /// Loads every assessment, newest first, with its student and teacher for the grid.
        /// </summary>
        private async Task LoadAssessments()
        {
            try
            {
                using var context = new QuranDbContext();
                // Include fills Student and Teacher, so each row still carries its student and
                // teacher after the context is disposed at the end of the try.
                var assessments = await context.Assessments
                    .Include(a => a.Student)
                    .Include(a => a.Teacher)
                    .OrderByDescending(a => a.AssessmentDate)
                    .ToListAsync();

                AssessmentsDataGrid.ItemsSource = assessments;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading assessments");
                MessageBox.Show("خطأ في تحميل التقييمات: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new AssessmentDialog();
            if (dialog.ShowDialog() == true)
            {
                await LoadAssessments();
            }
        }

        private async void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The selected row is an entity from the last load, passed to the dialog as it is; the
            // grid is reloaded only when the dialog returns true.
            if (AssessmentsDataGrid.SelectedItem is Assessment assessment)
            {
                var dialog = new AssessmentDialog(assessment);
                if (dialog.ShowDialog() == true)
                {
                    await LoadAssessments();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار تقييم للتعديل", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadAssessments();
        }

        /// <summary>
        /// Prints the assessments that the grid shows.
        /// </summary>
        private async void BtnPrintList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast works because LoadAssessments sets a List<Assessment>; if nothing has
                // loaded yet, ItemsSource is null and an empty list is printed.
                var assessments = AssessmentsDataGrid.ItemsSource as List<Assessment> ?? new List<Assessment>();
                var document = await PrintService.CreateAssessmentListDocument(assessments);
                new PrintPreviewDialog(document).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing assessments list");
                MessageBox.Show("خطأ في الطباعة: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
