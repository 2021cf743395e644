/*
 * Creates a new teacher record or edits an existing one through a form. Passing a teacher to the
 * constructor puts the dialog in edit mode and fills the controls from that object; passing
 * nothing leaves the form empty with today's hire date. Save checks the two required names and
 * maps the chosen specialization tag to an Arabic name. It then opens a fresh database context and
 * either adds a new entity or reloads the stored row by TeacherID and copies the form values onto
 * it. On success the dialog closes with a true result; on any failure it logs, shows the message
 * and stays open.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;

namespace QuranTeachingApp.Views.Dialogs;

/// <summary>
/// Dialog for adding/editing teachers
/// </summary>
public partial class TeacherDialog : Window
{
    private readonly LanguageService _languageService;
    /// <summary>
    /// Null means create mode. The passed object is only read to fill the form and to get its
    /// TeacherID; saving writes to a copy reloaded in a new context, not to this instance.
    /// </summary>
    private Teacher? _teacher;

    public TeacherDialog(Teacher? teacher = null)
    {
        InitializeComponent();
        _languageService = LanguageService.Instance;
        _teacher = teacher;
        
        if (_teacher != null)
        {
            // In create mode the title stays as declared in XAML.
            Title = _languageService.GetString("EditTeacher");
            LoadTeacherData();
        }
        else
        {
            // Save also falls back to DateTime.Now if the picker is cleared, so a new teacher
            // always gets a hire date.
            DpHireDate.SelectedDate = DateTime.Now;
        }
    }

    private void LoadTeacherData()
    {
        if (_teacher == null) return;

        TxtFirstName.Text = _teacher.FirstName;
        TxtLastName.Text = _teacher.LastName;
        TxtFirstNameArabic.Text = _teacher.FirstNameArabic;
        TxtLastNameArabic.Text = _teacher.LastNameArabic;
        TxtEmail.Text = _teacher.Email;
        TxtPhone.Text = _teacher.Phone;
        TxtQualifications.Text = "";
        ChkIsActive.IsChecked = _teacher.IsActive;
        DpHireDate.SelectedDate = _teacher.HireDate;
        
        // The stored path is shown even when the file no longer exists; a preview is only
        // attempted when File.Exists finds it.
        if (!string.IsNullOrEmpty(_teacher.PhotoPath))
        {
            TxtPhotoPath.Text = _teacher.PhotoPath;
            if (File.Exists(_teacher.PhotoPath))
            {
                // A decode failure here leaves the preview empty without logging or a message,
                // unlike the browse handler.
                try
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(_teacher.PhotoPath);
                    // OnLoad reads the whole image during EndInit, so the file is not held open
                    // afterwards.
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    ImgPhoto.Source = bitmap;
                }
                catch { }
            }
        }
        
        // Select matching specialization
        if (!string.IsNullOrEmpty(_teacher.Specialization))
        {
            // Items are matched on their Tag, not their displayed text; when no Tag matches, the
            // combo keeps its XAML default selection.
            foreach (System.Windows.Controls.ComboBoxItem item in CmbSpecialization.Items)
            {
                if (item.Tag?.ToString() == _teacher.Specialization)
                {
                    CmbSpecialization.SelectedItem = item;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every failure after this point, including database errors and the missing-row throw, ends in
    /// the catch, so the async void handler does not raise an exception to the dispatcher.
    /// </summary>
    private async void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Validation
            if (string.IsNullOrWhiteSpace(TxtFirstName.Text))
            {
                MessageBox.Show($"{_languageService.GetString("ColumnFirstName")} {_languageService.GetString("MsgError")}", 
                    _languageService.GetString("MsgError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(TxtLastName.Text))
            {
                MessageBox.Show($"{_languageService.GetString("ColumnLastName")} {_languageService.GetString("MsgError")}", 
                    _languageService.GetString("MsgError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Get selected specialization
            var specialization = "General";
            // No selection, or an item with a null Tag, yields "General", which the switch below
            // sends to its default arm.
            if (CmbSpecialization.SelectedItem is System.Windows.Controls.ComboBoxItem selectedItem)
            {
                specialization = selectedItem.Tag?.ToString() ?? "General";
            }

            // The context lives only for this click and is disposed when the handler exits, on
            // success or after an exception.
            using var context = new QuranDbContext();

            // Determine Arabic specialization name
            string specializationArabic = specialization switch
            {
                "Tajweed" => "التجويد",
                "Memorization" => "الحفظ",
                "Tafsir" => "التفسير",
                "Qira'at" => "القراءات",
                _ => "عام"
            };

            // CreatedDate is set only in this branch, so edits keep the original creation date.
            if (_teacher == null)
            {
                // Create new teacher
                var newTeacher = new Teacher
                {
                    FirstName = TxtFirstName.Text.Trim(),
                    LastName = TxtLastName.Text.Trim(),
                    FirstNameArabic = TxtFirstNameArabic.Text.Trim(),
                    LastNameArabic = TxtLastNameArabic.Text.Trim(),
                    Email = TxtEmail.Text.Trim(),
                    Phone = TxtPhone.Text.Trim(),
                    Specialization = specialization,
                    SpecializationArabic = specializationArabic,
                    HireDate = DpHireDate.SelectedDate ?? DateTime.Now,
                    IsActive = ChkIsActive.IsChecked ?? true,
                    CreatedDate = DateTime.Now,
                    PhotoPath = TxtPhotoPath.Text.Trim()
                };

                context.Teachers.Add(newTeacher);
            }
            else
            {
                // Update existing teacher
                var existingTeacher = await context.Teachers.FindAsync(_teacher.TeacherID);
                // If the row was deleted elsewhere, the throw below reports it and the dialog stays
                // open.
                if (existingTeacher != null)
                {
                    // Values are trimmed the same way as in the create branch, so both paths store
                    // identical text for the same input.
                    existingTeacher.FirstName = TxtFirstName.Text.Trim();
                    existingTeacher.LastName = TxtLastName.Text.Trim();
                    existingTeacher.FirstNameArabic = TxtFirstNameArabic.Text.Trim();
                    existingTeacher.LastNameArabic = TxtLastNameArabic.Text.Trim();
                    existingTeacher.Email = TxtEmail.Text.Trim();
                    existingTeacher.Phone = TxtPhone.Text.Trim();
                    existingTeacher.Specialization = specialization;
                    existingTeacher.SpecializationArabic = specializationArabic;
                    // If the picker was cleared, an edit replaces the stored hire date with the
                    // current time.
                    existingTeacher.HireDate = DpHireDate.SelectedDate ?? DateTime.Now;
                    existingTeacher.IsActive = ChkIsActive.IsChecked ?? true;
                    existingTeacher.PhotoPath = TxtPhotoPath.Text.Trim();
                }
                else throw new InvalidOperationException("السجل غير موجود، ربما تم حذفه");
            }

            // One SaveChangesAsync commits either the insert or the changed properties of the
            // tracked entity.
            await context.SaveChangesAsync();

            MessageBox.Show($"{_languageService.GetString("MsgSaveSuccess")}", 
                _languageService.GetString("BtnSave"), MessageBoxButton.OK, MessageBoxImage.Information);

            // A true result tells the caller that data changed.
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error saving teacher");
            MessageBox.Show($"{_languageService.GetString("MsgError")}: {ex.Message}", 
                _languageService.GetString("MsgError"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void BtnBrowsePhoto_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "اختر صورة الهوية",
            Filter = "Image files (*.jpg, *.jpeg, *.png)|*.jpg;*.jpeg;*.png|All files (*.*)|*.*"
        };

        if (dialog.ShowDialog() == true)
        {
            // The path is stored before decoding, so a failed preview still leaves the path to be
            // saved.
            TxtPhotoPath.Text = dialog.FileName;
            try
            {
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(dialog.FileName);
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                ImgPhoto.Source = bitmap;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading image");
                MessageBox.Show("خطأ في تحميل الصورة", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
