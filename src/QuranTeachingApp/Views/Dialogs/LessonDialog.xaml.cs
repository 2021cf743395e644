/*
 * Lets the user create a lesson or edit an existing one, reading and writing it through a database
 * context that the dialog owns and disposes when it closes. The constructors only set up fields;
 * the Loaded handler fills the class and teacher boxes with active rows and then either copies an
 * existing lesson into the controls or preselects a given class and that class's teacher. Save
 * checks the required selections, strips the number from the surah item, derives an Arabic
 * lesson-type label and parses the optional numbers. It then updates the lesson row fetched again
 * by ID, or adds a new one, saves once and returns DialogResult true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Serilog;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;

namespace QuranTeachingApp.Views.Dialogs
{
    /// <summary>
    /// Lesson Dialog
    /// Dialog for adding/editing lessons
    /// </summary>
    public partial class LessonDialog : Window
    {
        /// <summary>
        /// Created per dialog and owned by it, so entities queried here are tracked only by this
        /// context; OnClosed disposes it.
        /// </summary>
        private readonly QuranDbContext _context;
        /// <summary>
        /// Used only to fill the controls and to give the key for Save, which loads its own tracked
        /// copy through the fresh _context, so this object itself is not modified by saving.
        /// </summary>
        private readonly Lesson? _existingLesson;
        private readonly LanguageService _languageService;
        /// <summary>
        /// Used only when no existing lesson is given, to preselect a class and its teacher for a
        /// new lesson.
        /// </summary>
        private readonly int? _preselectedClassId;

        /// <summary>
        /// Database queries wait for the Loaded event instead of running in the constructor, so the
        /// window is built before the combo boxes are filled.
        /// </summary>
        public LessonDialog(int? classId = null)
        {
            InitializeComponent();
            _context = new QuranDbContext();
            _languageService = LanguageService.Instance;
            _preselectedClassId = classId;
            Loaded += LessonDialog_Loaded;
        }

        /// <summary>
        /// Chains to this() so the edit path gets the same context and Loaded handler with no
        /// preselected class; the title is set after InitializeComponent, so it overrides the XAML
        /// title.
        /// </summary>
        public LessonDialog(Lesson existingLesson) : this()
        {
            _existingLesson = existingLesson;
            Title = _languageService.GetString("LessonEdit");
        }

        /// <summary>
        /// Both lists are loaded before any selection is made, because SelectedItem must be one of
        /// the objects in ItemsSource; the later FirstOrDefault lookups search those same lists for
        /// that reason.
        /// </summary>
        private async void LessonDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var classes = await _context.Classes
                    .Where(c => c.IsActive)
                    .OrderBy(c => c.ClassName)
                    .ToListAsync();
                // Only active classes are offered, so a lesson whose class is now inactive finds
                // no match below; the class box stays empty and Save refuses until another class
                // is chosen.
                CmbClass.ItemsSource = classes;

                var teachers = await _context.Teachers
                    .Where(t => t.IsActive)
                    .OrderBy(t => t.FirstName)
                    .ToListAsync();
                CmbTeacher.ItemsSource = teachers;

                // The first lesson type and surah are selected before the edit branch, so an edit
                // overrides them and any stored value with no matching item falls back to these
                // defaults.
                if (CmbLessonType.Items.Count > 0)
                {
                    CmbLessonType.SelectedIndex = 0;
                }

                if (CmbSurah.Items.Count > 0)
                {
                    CmbSurah.SelectedIndex = 0;
                }

                if (_existingLesson != null)
                {
                    DpLessonDate.SelectedDate = _existingLesson.LessonDate;

                    // Surah items read "number - name" and Save stores the name after " - ", so the
                    // item whose name equals the stored one is chosen, not one that merely contains
                    // it. If SurahNameArabic is null no item matches and the first stays selected.
                    foreach (ComboBoxItem item in CmbSurah.Items)
                    {
                        var content = item.Content?.ToString() ?? "";
                        if (content == _existingLesson.SurahNameArabic || content.EndsWith(" - " + _existingLesson.SurahNameArabic))
                        {
                            CmbSurah.SelectedItem = item;
                            break;
                        }
                    }

                    // Null ayah numbers show as empty text, which Save's TryParse turns back into
                    // null; a null duration shows 60.
                    TxtAyahFrom.Text = _existingLesson.AyahStart?.ToString() ?? string.Empty;
                    TxtAyahTo.Text = _existingLesson.AyahEnd?.ToString() ?? string.Empty;
                    TxtDuration.Text = _existingLesson.Duration?.ToString() ?? "60";
                    TxtNotes.Text = _existingLesson.Notes;
                    TxtObjectives.Text = _existingLesson.Objectives;
                    TxtHomework.Text = _existingLesson.Homework;

                    // Matched by ClassID within the loaded list rather than assigning the stored
                    // entity, which would not be one of the items.
                    var selectedClass = classes.FirstOrDefault(c => c.ClassID == _existingLesson.ClassID);
                    if (selectedClass != null)
                    {
                        CmbClass.SelectedItem = selectedClass;
                    }

                    var selectedTeacher = teachers.FirstOrDefault(t => t.TeacherID == _existingLesson.TeacherID);
                    if (selectedTeacher != null)
                    {
                        CmbTeacher.SelectedItem = selectedTeacher;
                    }

                    // Save stores the chosen item's Content text in LessonType, so an exact text
                    // match restores it; a stored value no item carries leaves the first type
                    // selected.
                    var lessonTypeString = _existingLesson.LessonType;
                    foreach (ComboBoxItem item in CmbLessonType.Items)
                    {
                        if (item.Content.ToString() == lessonTypeString)
                        {
                            CmbLessonType.SelectedItem = item;
                            break;
                        }
                    }
                }
                else if (_preselectedClassId.HasValue)
                {
                    // For a new lesson, a preselected class found among active classes also
                    // selects the class's own teacher when that teacher is active; otherwise the
                    // boxes stay empty.
                    var selectedClass = classes.FirstOrDefault(c => c.ClassID == _preselectedClassId.Value);
                    if (selectedClass != null)
                    {
                        CmbClass.SelectedItem = selectedClass;

                        var teacher = teachers.FirstOrDefault(t => t.TeacherID == selectedClass.TeacherID);
                        if (teacher != null)
                        {
                            CmbTeacher.SelectedItem = teacher;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading lesson dialog");
                MessageBox.Show(
                    _languageService.GetString("Error") + ": " + ex.Message,
                    _languageService.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// async void click handler: every failure is caught below, and a missing date, class,
        /// teacher, surah or lesson type shows a warning and keeps the dialog open.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!DpLessonDate.SelectedDate.HasValue || CmbClass.SelectedItem == null ||
                    CmbTeacher.SelectedItem == null || CmbSurah.SelectedItem == null ||
                    CmbLessonType.SelectedItem == null)
                {
                    MessageBox.Show(
                        _languageService.GetString("FillRequiredFields"),
                        _languageService.GetString("Error"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                // The casts hold because the class and teacher boxes are bound to Class and
                // Teacher lists, while the surah and lesson-type boxes are filled with
                // ComboBoxItem elements.
                var selectedClass = (Class)CmbClass.SelectedItem;
                var selectedTeacher = (Teacher)CmbTeacher.SelectedItem;
                var selectedSurah = (ComboBoxItem)CmbSurah.SelectedItem;
                var selectedLessonType = ((ComboBoxItem)CmbLessonType.SelectedItem).Content.ToString() ?? string.Empty;

                var surahItemText = selectedSurah.Content?.ToString() ?? "الفاتحة";
                // Removes the number prefix: "2 - البقرة" becomes "البقرة". Content without " - "
                // is used as is. SurahName and SurahNameArabic both get this Arabic name.
                var surahName = surahItemText.Contains(" - ")
                    ? surahItemText.Substring(surahItemText.IndexOf(" - ") + 3)
                    : surahItemText;

                // The first keyword that matches wins, so the order of tests matters; text
                // matching none keeps the default label. Example: "Revision" skips the
                // Memorization test and gets the revision label.
                string lessonTypeArabic = "درس";
                if (selectedLessonType.Contains("Memorization") || selectedLessonType.Contains("تحفيظ"))
                    lessonTypeArabic = "تحفيظ";
                else if (selectedLessonType.Contains("Revision") || selectedLessonType.Contains("مراجعة"))
                    lessonTypeArabic = "مراجعة";
                else if (selectedLessonType.Contains("Recitation") || selectedLessonType.Contains("تلاوة"))
                    lessonTypeArabic = "تلاوة";
                else if (selectedLessonType.Contains("Tajweed") || selectedLessonType.Contains("تجويد"))
                    lessonTypeArabic = "تجويد";

                // Empty or non-numeric text gives null instead of failing: "7" gives 7, while ""
                // and "7a" give null.
                int? ayahStart = null;
                int? ayahEnd = null;
                int? duration = null;

                if (int.TryParse(TxtAyahFrom.Text, out var ayahFrom))
                    ayahStart = ayahFrom;
                if (int.TryParse(TxtAyahTo.Text, out var ayahTo))
                    ayahEnd = ayahTo;
                if (int.TryParse(TxtDuration.Text, out var dur))
                    duration = dur;

                if (_existingLesson != null)
                {
                    // The row is fetched by key in this context so that the property changes below
                    // are tracked and written by the single SaveChangesAsync.
                    var lesson = await _context.Lessons.FindAsync(_existingLesson.LessonID);
                    if (lesson != null)
                    {
                        lesson.LessonDate = DpLessonDate.SelectedDate.Value;
                        lesson.ClassID = selectedClass.ClassID;
                        lesson.TeacherID = selectedTeacher.TeacherID;
                        lesson.SurahName = surahName;
                        lesson.SurahNameArabic = surahName;
                        lesson.AyahStart = ayahStart;
                        lesson.AyahEnd = ayahEnd;
                        lesson.LessonType = selectedLessonType;
                        lesson.LessonTypeArabic = lessonTypeArabic;
                        lesson.Duration = duration;
                        lesson.Notes = TxtNotes.Text?.Trim();
                        lesson.Objectives = TxtObjectives.Text?.Trim();
                        lesson.Homework = TxtHomework.Text?.Trim();
                    }
                }
                else
                {
                    // CreatedDate is set only for new rows, so an edit keeps the original creation
                    // time.
                    var lesson = new Lesson
                    {
                        LessonDate = DpLessonDate.SelectedDate.Value,
                        ClassID = selectedClass.ClassID,
                        TeacherID = selectedTeacher.TeacherID,
                        SurahName = surahName,
                        SurahNameArabic = surahName,
                        AyahStart = ayahStart,
                        AyahEnd = ayahEnd,
                        LessonType = selectedLessonType,
                        LessonTypeArabic = lessonTypeArabic,
                        Duration = duration,
                        Notes = TxtNotes.Text?.Trim(),
                        Objectives = TxtObjectives.Text?.Trim(),
                        Homework = TxtHomework.Text?.Trim(),
                        CreatedDate = DateTime.Now
                    };
                    _context.Lessons.Add(lesson);
                }

                // One save covers both the update and the insert; if it throws, the catch reports
                // the error and the dialog stays open for another try.
                await _context.SaveChangesAsync();

                MessageBox.Show(
                    _languageService.GetString("LessonSaved"),
                    _languageService.GetString("Success"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // Setting DialogResult to true is how the caller of ShowDialog learns that a
                // lesson was saved.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving lesson");
                MessageBox.Show(
                    _languageService.GetString("Error") + ": " + ex.Message,
                    _languageService.GetString("Error"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Returns false so the caller does nothing, and no pending changes are saved.
            DialogResult = false;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The context is disposed after the window closes, so no handler of this dialog may
            // use it afterwards.
            _context?.Dispose();
        }
    }
}
