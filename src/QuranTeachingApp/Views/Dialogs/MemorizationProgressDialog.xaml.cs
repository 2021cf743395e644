/*
 * Adds or edits a student's memorization record for one surah. The one-argument constructor sets
 * default selections. The two-argument constructor chains to it and then overwrites those defaults
 * from the given record, matching combo-box items by tag or text. Saving reads the controls, opens
 * a fresh database context, and either updates the reloaded row or adds a row for the stored
 * student ID. On success the dialog closes with a true result; a failure is logged and shown, and
 * the dialog stays open.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class MemorizationProgressDialog : Window
    {
        private readonly LanguageService _languageService;
        private readonly int _studentId;
        /// <summary>
        /// Null means the dialog is adding a new record; only the editing constructor sets it, and
        /// both loading and saving branch on it.
        /// </summary>
        private MemorizationProgress? _existingProgress;

        public MemorizationProgressDialog(int studentId)
        {
            InitializeComponent();
            _languageService = LanguageService.Instance;
            _studentId = studentId;

            // Default values
            DpStartDate.SelectedDate = DateTime.Now;
            CmbSurah.SelectedIndex = 0;
        }

        /// <summary>
        /// Chaining to the one-argument constructor runs InitializeComponent and the defaults
        /// first, so LoadProgressData can then overwrite them with the record's values.
        /// </summary>
        public MemorizationProgressDialog(int studentId, MemorizationProgress existingProgress) : this(studentId)
        {
            _existingProgress = existingProgress;
            TxtDialogTitle.Text = "تعديل التقدم في الحفظ";
            LoadProgressData();
        }

        private void LoadProgressData()
        {
            if (_existingProgress == null) return;

            // Set Surah
            foreach (ComboBoxItem item in CmbSurah.Items)
            {
                // Surahs are matched by comparing their Tag text with the stored number; if none
                // matches, the first item selected by the constructor stays selected.
                if (item.Tag?.ToString() == _existingProgress.SurahNumber.ToString())
                {
                    CmbSurah.SelectedItem = item;
                    break;
                }
            }

            // Set Juz
            foreach (ComboBoxItem item in CmbJuz.Items)
            {
                // Juz items are matched by their displayed Content rather than a Tag, so a stored
                // number with no matching item leaves the Juz selection unchanged.
                if (item.Content.ToString() == _existingProgress.JuzNumber.ToString())
                {
                    CmbJuz.SelectedItem = item;
                    break;
                }
            }

            // Set Ayahs memorized
            TxtAyahsMemorized.Text = _existingProgress.AyahsMemorized ?? "0";

            // Set Completion
            SliderCompletion.Value = (double)_existingProgress.CompletionPercentage;

            // Set Status
            foreach (ComboBoxItem item in CmbStatus.Items)
            {
                if (item.Tag?.ToString() == _existingProgress.Status)
                {
                    CmbStatus.SelectedItem = item;
                    break;
                }
            }

            DpStartDate.SelectedDate = _existingProgress.StartDate;
            DpCompletionDate.SelectedDate = _existingProgress.CompletionDate; // Nullable
        }

        private void SliderCompletion_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The handler can fire while InitializeComponent is still applying the slider's
            // initial value, before the label field is assigned, so the update is skipped then.
            if (TxtCompletionValue != null)
            {
                // The cast truncates rather than rounds: a value of 57.8 shows as 57%.
                TxtCompletionValue.Text = $"{(int)SliderCompletion.Value}%";
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CmbSurah.SelectedItem == null)
                {
                    MessageBox.Show("الرجاء اختيار السورة", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var selectedSurah = (ComboBoxItem)CmbSurah.SelectedItem;
                string surahName = selectedSurah.Content.ToString() ?? "";

                // A missing tag gives 0, while a tag that is not a number makes int.Parse throw,
                // which the catch below reports.
                int surahNumber = int.Parse(selectedSurah.Tag?.ToString() ?? "0");

                string ayahsMemorized = TxtAyahsMemorized.Text.Trim();

                var selectedJuzItem = CmbJuz.SelectedItem as ComboBoxItem;
                // With no Juz selected the text falls back to 1, which int.Parse turns into the
                // saved Juz number in either branch.
                string selectedJuz = selectedJuzItem?.Content?.ToString() ?? "1";

                var selectedStatusItem = CmbStatus.SelectedItem as ComboBoxItem;
                // With no status selected the record is saved as InProgress.
                string selectedStatus = selectedStatusItem?.Tag?.ToString() ?? "InProgress";

                // A new context is created for each save and disposed when the method returns; the
                // record passed to the constructor is never attached to it.
                using var context = new QuranDbContext();

                // The edit path reloads the row by ID in this new context. If the row is gone, the
                // throw is reported below and the dialog stays open.
                if (_existingProgress != null)
                {
                    // تعديل
                    var progress = await context.MemorizationProgresses.FindAsync(_existingProgress.ProgressID);
                    if (progress != null)
                    {
                        progress.SurahNumber = surahNumber;
                        progress.SurahName = surahName;
                        // Both name fields receive the same displayed combo-box text.
                        progress.SurahNameArabic = surahName;
                        progress.JuzNumber = int.Parse(selectedJuz);
                        progress.AyahsMemorized = ayahsMemorized;
                        progress.CompletionPercentage = (decimal)SliderCompletion.Value;
                        progress.Status = selectedStatus;
                        // A cleared start date is replaced by the current time, while a cleared
                        // completion date is stored as null.
                        progress.StartDate = DpStartDate.SelectedDate ?? DateTime.Now;
                        progress.CompletionDate = DpCompletionDate.SelectedDate;
                    }
                    else throw new InvalidOperationException("السجل غير موجود، ربما تم حذفه");
                }
                else
                {
                    // إضافة
                    var progress = new MemorizationProgress
                    {
                        StudentID = _studentId,
                        SurahNumber = surahNumber,
                        SurahName = surahName,
                        SurahNameArabic = surahName,
                        JuzNumber = int.Parse(selectedJuz),
                        AyahsMemorized = ayahsMemorized,
                        CompletionPercentage = (decimal)SliderCompletion.Value,
                        Status = selectedStatus,
                        StartDate = DpStartDate.SelectedDate ?? DateTime.Now,
                        CompletionDate = DpCompletionDate.SelectedDate
                    };

                    context.MemorizationProgresses.Add(progress);
                }

                // One call writes either the changes tracked on the reloaded row or the newly
                // added row.
                await context.SaveChangesAsync();

                MessageBox.Show("تم حفظ التقدم بنجاح", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error or the missing-row throw, lands here;
                // DialogResult is not set, so the dialog stays open for another attempt.
                Log.Error(ex, "Error saving memorization progress");
                MessageBox.Show("خطأ في الحفظ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
