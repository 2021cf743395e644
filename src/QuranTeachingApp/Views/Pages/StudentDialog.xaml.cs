/*
 * Edits one student record, or creates a new one when no Student is passed to the constructor. In
 * edit mode the constructor copies the given student's values into the form; otherwise it only
 * sets the enrollment date. On save, the handler checks the two name boxes and opens a fresh
 * QuranDbContext. It re-fetches the row by ID, or adds a new entity, then copies every form value
 * onto it. It also copies any chosen photo into an Images/Students folder under the app's base
 * directory, then saves. The photo path is held in one field shared by loading, browsing and
 * saving, and DialogResult tells the caller whether a save happened.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;

namespace QuranTeachingApp.Views.Pages
{
    public partial class StudentDialog : Window
    {
        /// <summary>
        /// The caller's student is only read, for its values and ID; the save writes to a
        /// separately fetched entity.
        /// </summary>
        private readonly Student? _student;
        private readonly bool _isEditMode;
        /// <summary>
        /// Path of the photo to copy on save. Empty means no new photo; it is set from the existing
        /// record, when its file still exists, or from the browse dialog.
        /// </summary>
        private string _selectedPhotoPath = string.Empty;
        private readonly LanguageService _languageService;

        public StudentDialog(Student? student = null)
        {
            InitializeComponent();
            _student = student;
            _isEditMode = student != null;
            _languageService = LanguageService.Instance;
            
            // Layout direction follows the current language and is set before any field is filled.
            FlowDirection = _languageService.GetFlowDirection();

            if (_isEditMode && _student != null)
            {
                LoadStudentData();
            }
            else
            {
                // A new student starts with the current date as enrollment date, which the user
                // can change.
                EnrollmentDatePicker.SelectedDate = DateTime.Now;
            }
        }

        private void LoadStudentData()
        {
            if (_student == null) return;

            FirstNameTextBox.Text = _student.FirstName;
            LastNameTextBox.Text = _student.LastName;
            FirstNameArabicTextBox.Text = _student.FirstNameArabic;
            LastNameArabicTextBox.Text = _student.LastNameArabic;
            DateOfBirthPicker.SelectedDate = _student.DateOfBirth;
            
            if (!string.IsNullOrEmpty(_student.Gender))
            {
                // Any non-empty gender other than "Male" selects the second item, e.g. "Female"
                // gives index 1.
                GenderComboBox.SelectedIndex = _student.Gender == "Male" ? 0 : 1;
            }

            EnrollmentDatePicker.SelectedDate = _student.EnrollmentDate;
            CurrentLevelTextBox.Text = _student.CurrentLevel;
            ParentNameTextBox.Text = _student.ParentName;
            ParentNameArabicTextBox.Text = _student.ParentNameArabic;
            ParentPhoneTextBox.Text = _student.ParentPhone;
            ParentEmailTextBox.Text = _student.ParentEmail;
            AddressTextBox.Text = _student.Address;
            AddressArabicTextBox.Text = _student.AddressArabic;
            MedicalNotesTextBox.Text = _student.MedicalNotes;
            IsActiveCheckBox.IsChecked = _student.IsActive;

            // Load photo if exists
            if (!string.IsNullOrEmpty(_student.PhotoPath) && File.Exists(_student.PhotoPath))
            {
                // When the stored file is gone, this branch is skipped and _selectedPhotoPath
                // stays empty, so saving leaves the record's PhotoPath as it was.
                TxtPhotoPath.Text = _student.PhotoPath;
                _selectedPhotoPath = _student.PhotoPath;
                LoadPhotoImage(_student.PhotoPath);
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Validate input
            if (string.IsNullOrWhiteSpace(FirstNameTextBox.Text) || 
                string.IsNullOrWhiteSpace(LastNameTextBox.Text))
            {
                // Only the two Latin name boxes are required; whitespace-only text counts as empty
                // and keeps the dialog open.
                MessageBox.Show(
                    "Please enter first and last name / الرجاء إدخال الاسم الأول واسم العائلة",
                    _languageService.GetString("MsgError"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            try
            {
                using var db = new QuranDbContext();

                Student student;
                if (_isEditMode && _student != null)
                {
                    // The row is re-fetched in this context rather than attaching _student, so the
                    // changes below are tracked here. If the row no longer exists, the exception
                    // goes to the catch and its message is shown.
                    student = await db.Students.FindAsync(_student.StudentID)
                        ?? throw new Exception("Student not found");
                }
                else
                {
                    student = new Student();
                    // The entity is added before its values are set; EF Core only inserts it when
                    // SaveChangesAsync runs.
                    db.Students.Add(student);
                }

                // Update properties
                student.FirstName = FirstNameTextBox.Text;
                student.LastName = LastNameTextBox.Text;
                student.FirstNameArabic = FirstNameArabicTextBox.Text;
                student.LastNameArabic = LastNameArabicTextBox.Text;
                student.DateOfBirth = DateOfBirthPicker.SelectedDate;
                // Gender comes from the selected item's Tag; with nothing selected it becomes an
                // empty string.
                student.Gender = (GenderComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                student.EnrollmentDate = EnrollmentDatePicker.SelectedDate ?? DateTime.Now;
                student.CurrentLevel = CurrentLevelTextBox.Text;
                student.ParentName = ParentNameTextBox.Text;
                student.ParentNameArabic = ParentNameArabicTextBox.Text;
                student.ParentPhone = ParentPhoneTextBox.Text;
                student.ParentEmail = ParentEmailTextBox.Text;
                student.Address = AddressTextBox.Text;
                student.AddressArabic = AddressArabicTextBox.Text;
                student.MedicalNotes = MedicalNotesTextBox.Text;
                // An indeterminate checkbox counts as active.
                student.IsActive = IsActiveCheckBox.IsChecked ?? true;
                student.LastModifiedDate = DateTime.Now;

                // Save photo if selected
                if (!string.IsNullOrEmpty(_selectedPhotoPath) && File.Exists(_selectedPhotoPath))
                {
                    // Copy photo to app directory
                    var photosFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Students");
                    Directory.CreateDirectory(photosFolder);
                    
                    // Combines StudentID, the current tick count and the source extension, e.g. a
                    // .jpg picked for student 7 becomes student_7_<ticks>.jpg. Each save therefore
                    // writes a new file instead of replacing an earlier one; for a new student the
                    // ID is read before SaveChangesAsync runs.
                    var fileName = $"student_{student.StudentID}_{DateTime.Now.Ticks}{Path.GetExtension(_selectedPhotoPath)}";
                    var destPath = Path.Combine(photosFolder, fileName);
                    
                    if (_selectedPhotoPath != destPath)
                    {
                        // Overwrite is allowed, so an existing file with the same name is replaced
                        // instead of throwing.
                        File.Copy(_selectedPhotoPath, destPath, true);
                    }
                    
                    // The stored path is absolute, pointing into the copy rather than the user's
                    // original file.
                    student.PhotoPath = destPath;
                }

                await db.SaveChangesAsync();

                MessageBox.Show(
                    _languageService.GetString("MsgSaveSuccess"),
                    _languageService.GetString("BtnSave"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // Setting DialogResult to true makes the caller's ShowDialog return true, which is
                // what triggers the grid reload.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving student");
                MessageBox.Show(
                    $"{_languageService.GetString("MsgError")}: {ex.Message}",
                    _languageService.GetString("MsgError"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnBrowsePhoto_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "صور (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg",
                Title = "اختر صورة الطالب"
            };

            if (dialog.ShowDialog() == true)
            {
                // The chosen file is only remembered here; it is copied on save, so cancelling
                // leaves no copy behind.
                _selectedPhotoPath = dialog.FileName;
                TxtPhotoPath.Text = dialog.FileName;
                LoadPhotoImage(dialog.FileName);
            }
        }

        private void LoadPhotoImage(string path)
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not kept open after
                // loading.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // new Uri needs an absolute path; a relative one throws here and is only logged.
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
                ImgPhoto.Source = bitmap;
            }
            catch (Exception ex)
            {
                // On failure the previous picture stays shown, and _selectedPhotoPath is still
                // used by the save.
                Log.Error(ex, "Error loading photo");
            }
        }
    }
}
