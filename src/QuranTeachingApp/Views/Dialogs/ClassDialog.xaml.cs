/*
 * Edits a class passed in, or creates a new one, taught by one of the active teachers. One context
 * is created in the constructor, used both to load teachers and to save, and disposed in OnClosed,
 * so the teacher objects in the combo are tracked by the context that saves. Loaded fills the
 * teacher list and, when editing, copies the class into the fields. Save requires a name, a
 * teacher and an integer maximum, then updates or inserts the class and closes with true.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class ClassDialog : Window
    {
        /// <summary>
        /// Lives as long as the window and is disposed in OnClosed.
        /// </summary>
        private readonly QuranDbContext _context;
        /// <summary>
        /// Null when creating a new class.
        /// </summary>
        private readonly Class? _existingClass;
        private readonly LanguageService _languageService;

        public ClassDialog()
        {
            InitializeComponent();
            _context = new QuranDbContext();
            _languageService = LanguageService.Instance;
            Loaded += ClassDialog_Loaded;
        }

        public ClassDialog(Class existingClass) : this()
        {
            _existingClass = existingClass;
            // The constructor chain has already set the language service this reads.
            Title = _languageService.GetString("EditClass");
        }

        private async void ClassDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var teachers = await _context.Teachers
                    .Where(t => t.IsActive)
                    .OrderBy(t => t.FirstName)
                    .ToListAsync();
                
                CmbTeacher.ItemsSource = teachers;
                
                if (_existingClass != null)
                {
                    // Shows the Arabic name when it is not empty, otherwise the other name.
                    TxtClassName.Text = !string.IsNullOrEmpty(_existingClass.ClassNameArabic) 
                        ? _existingClass.ClassNameArabic 
                        : _existingClass.ClassName;
                    TxtMaxStudents.Text = _existingClass.MaxStudents.ToString();
                    TxtSchedule.Text = _existingClass.Schedule;
                    ChkActive.IsChecked = _existingClass.IsActive;
                    
                    // SelectedItem needs an instance from the loaded list, so the teacher is
                    // matched by ID. An inactive or missing teacher leaves the combo empty, and
                    // Save refuses until one is picked.
                    var teacher = teachers.FirstOrDefault(t => t.TeacherID == _existingClass.TeacherID);
                    if (teacher != null)
                        CmbTeacher.SelectedItem = teacher;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading class dialog");
                MessageBox.Show(_languageService.GetString("Error") + ": " + ex.Message, 
                    _languageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // One shared message covers all three checks; the maximum must parse as an
                // integer, so "20" passes but "20.5" or a blank fails.
                if (string.IsNullOrWhiteSpace(TxtClassName.Text) ||
                    CmbTeacher.SelectedItem == null ||
                    !int.TryParse(TxtMaxStudents.Text, out int maxStudents))
                {
                    MessageBox.Show(_languageService.GetString("FillRequiredFields"),
                        _languageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var teacher = (Teacher)CmbTeacher.SelectedItem;
                
                if (_existingClass != null)
                {
                    // The same trimmed text goes into both name columns, so a distinct stored name
                    // in the other column is replaced.
                    var className = TxtClassName.Text.Trim();
                    _existingClass.ClassName = className;
                    _existingClass.ClassNameArabic = className;
                    _existingClass.TeacherID = teacher.TeacherID;
                    _existingClass.Teacher = teacher;
                    _existingClass.MaxStudents = maxStudents;
                    _existingClass.Schedule = TxtSchedule.Text?.Trim() ?? string.Empty;
                    // An undetermined check box counts as active.
                    _existingClass.IsActive = ChkActive.IsChecked ?? true;
                    // _existingClass comes from the caller, not this context. Update attaches it
                    // and marks every column modified; its Teacher is the selected teacher this
                    // context already tracks, so no second instance of it is attached.
                    _context.Classes.Update(_existingClass);
                }
                else
                {
                    var className = TxtClassName.Text.Trim();
                    // Only a new class gets StartDate; an edit keeps the value already on the
                    // object.
                    var newClass = new Class
                    {
                        ClassName = className,
                        ClassNameArabic = className,
                        TeacherID = teacher.TeacherID,
                        MaxStudents = maxStudents,
                        Schedule = TxtSchedule.Text?.Trim() ?? string.Empty,
                        IsActive = ChkActive.IsChecked ?? true,
                        StartDate = DateTime.Now
                    };
                    _context.Classes.Add(newClass);
                }

                // On failure the error is shown and the dialog stays open, while the caller's
                // class object already holds the edited values.
                await _context.SaveChangesAsync();
                
                MessageBox.Show(_languageService.GetString("ClassSaved"),
                    _languageService.GetString("Success"), MessageBoxButton.OK, MessageBoxImage.Information);
                
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving class");
                MessageBox.Show(_languageService.GetString("Error") + ": " + ex.Message,
                    _languageService.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs after every close, whether the class was saved or cancelled.
            _context?.Dispose();
        }
    }
}
