/*
 * Creates a new assessment, or edits one passed in, for a student found by live search and a
 * teacher picked from the active teachers. On load it fills the teacher list and then, when
 * editing, copies the stored assessment into the controls. Typing in the search box queries up to
 * ten matching active students and shows them in a popup, and clicking a row sets the selected
 * student. Save checks that a student and a teacher are chosen, parses the optional scores, and
 * either updates the stored row or inserts a new one. Each database step opens and disposes its
 * own QuranDbContext.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class AssessmentDialog : Window
    {
        private readonly LanguageService _languageService;
        /// <summary>
        /// Null when creating. When set, loading copies it into the controls and Save updates the
        /// stored row with this ID instead of inserting one.
        /// </summary>
        private Assessment? _existingAssessment;
        /// <summary>
        /// The student Save will use. It is set only by clicking a popup row or by loading an
        /// edited assessment, so typing in the search box does not change it.
        /// </summary>
        private Student? _selectedStudent;
        /// <summary>
        /// Counts the student searches started, so that only the latest one fills the popup.
        /// </summary>
        private int _searchVersion;

        /// <summary>
        /// The date defaults to now, and loading waits for Loaded so that the edit constructor has
        /// stored the assessment before the handler reads it.
        /// </summary>
        public AssessmentDialog()
        {
            InitializeComponent();
            _languageService = LanguageService.Instance;
            DpAssessmentDate.SelectedDate = DateTime.Now;
            
            Loaded += AssessmentDialog_Loaded;
        }

        /// <summary>
        /// Chaining to the default constructor builds the controls first, so the title box exists
        /// when it is set here.
        /// </summary>
        public AssessmentDialog(Assessment existingAssessment) : this()
        {
            _existingAssessment = existingAssessment;
            TxtDialogTitle.Text = "تعديل التقييم";
        }

        private async void AssessmentDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Teachers must be in the combo before LoadAssessmentData sets the selected teacher,
            // or no item would match the stored TeacherID.
            await LoadData();
            if (_existingAssessment != null)
            {
                LoadAssessmentData();
            }
        }

        /// <summary>
        /// Fills the teacher combo with active teachers in first-name order. On failure it logs the
        /// error, shows a message and leaves the combo empty.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                using var context = new QuranDbContext();
                
                // Load teachers
                var teachers = await context.Teachers
                    .Where(t => t.IsActive)
                    .OrderBy(t => t.FirstName)
                    .ToListAsync();
                
                CmbTeacher.ItemsSource = teachers;
                // Only a new assessment defaults to the first teacher; an edit gets its stored
                // teacher from LoadAssessmentData.
                if (teachers.Any() && _existingAssessment == null)
                {
                    CmbTeacher.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading data for assessment dialog");
                MessageBox.Show("خطأ في تحميل البيانات: " + ex.Message, "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows at most ten active students in first-name order whose Latin name contains the text
        /// in any case, whose Arabic name contains it as typed, or whose ID contains it as digits.
        /// For example, "12" matches IDs 12, 112 and 1203. Errors are only logged.
        /// </summary>
        private async Task LoadStudents(string searchText = "")
        {
            // The counter goes up before the blank check, so clearing the box also makes any
            // search still running drop its results.
            var version = ++_searchVersion;
            try
            {
                using var context = new QuranDbContext();
                
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    StudentSearchResults.ItemsSource = null;
                    StudentSearchPopup.IsOpen = false;
                    return;
                }

                // Lowering the text only affects Latin letters, which lets the lowered Latin names
                // match regardless of case while Arabic text is compared unchanged.
                searchText = searchText.ToLower();
                var students = await context.Students
                    .Where(s => s.IsActive && 
                        (s.FirstName.ToLower().Contains(searchText) ||
                         s.LastName.ToLower().Contains(searchText) ||
                         (s.FirstNameArabic != null && s.FirstNameArabic.Contains(searchText)) ||
                         (s.LastNameArabic != null && s.LastNameArabic.Contains(searchText)) ||
                         s.StudentID.ToString().Contains(searchText)))
                    .OrderBy(s => s.FirstName)
                    .Take(10)
                    .ToListAsync();
                
                // A search started later has the newer text, so this one's results are dropped.
                if (version != _searchVersion) return;
                StudentSearchResults.ItemsSource = students;
                StudentSearchPopup.IsOpen = students.Any();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading students");
            }
        }

        private async void TxtStudentSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Every keystroke starts a search, and the version check keeps a slower earlier reply
            // from replacing a newer one.
            await LoadStudents(TxtStudentSearch.Text);
        }

        private void TxtStudentSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(TxtStudentSearch.Text))
            {
                // The call is not awaited; LoadStudents catches and logs its own errors.
                LoadStudents(TxtStudentSearch.Text);
            }
        }

        /// <summary>
        /// The popup closes 200 ms after focus leaves, so a click on a result still reaches the
        /// list before it hides. The continuation may run off the UI thread, so the popup is
        /// changed through Dispatcher.Invoke.
        /// </summary>
        private void TxtStudentSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            // Delay to allow selection from popup
            Task.Delay(200).ContinueWith(_ => Dispatcher.Invoke(() =>
            {
                StudentSearchPopup.IsOpen = false;
            }));
        }

        private void StudentSearchResults_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click that leaves no row selected changes nothing.
            if (StudentSearchResults.SelectedItem is Student student)
            {
                _selectedStudent = student;
                TxtStudentSearch.Text = student.FullName;
                TxtSelectedStudentId.Text = student.StudentID.ToString();
                StudentSearchPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Reloads the student by the stored ID and copies the date, scores and feedback into the
        /// controls. If no student has that ID, the search fields stay blank and Save refuses until
        /// one is chosen.
        /// </summary>
        private void LoadAssessmentData()
        {
            if (_existingAssessment == null) return;

            // Load student
            using var context = new QuranDbContext();
            _selectedStudent = context.Students.FirstOrDefault(s => s.StudentID == _existingAssessment.StudentID);
            if (_selectedStudent != null)
            {
                TxtStudentSearch.Text = _selectedStudent.FullName;
                TxtSelectedStudentId.Text = _selectedStudent.StudentID.ToString();
            }

            // Load teacher
            CmbTeacher.SelectedValue = _existingAssessment.TeacherID;

            // Load date and scores
            DpAssessmentDate.SelectedDate = _existingAssessment.AssessmentDate;
            // A missing score is shown blank, so saving an unchanged edit keeps it null.
            TxtTajweedScore.Text = _existingAssessment.TajweedScore?.ToString() ?? "";
            TxtFluencyScore.Text = _existingAssessment.FluencyScore?.ToString() ?? "";
            TxtMemorizationScore.Text = _existingAssessment.MemorizationScore?.ToString() ?? "";
            TxtOverallScore.Text = _existingAssessment.OverallScore?.ToString() ?? "";
            // The Arabic feedback is shown when present, otherwise the other feedback column.
            TxtFeedback.Text = _existingAssessment.FeedbackArabic ?? _existingAssessment.Feedback;
        }

        /// <summary>
        /// The student is checked before the teacher, and the first failure shows a warning and
        /// stops without touching the database.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation
                if (_selectedStudent == null)
                {
                    MessageBox.Show("الرجاء اختيار طالب من قائمة البحث", 
                        "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (CmbTeacher.SelectedItem == null)
                {
                    MessageBox.Show("الرجاء اختيار معلم", 
                        "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Parse scores
                decimal? tajweedScore = null;
                // Scores are parsed with the current culture; "9.5" becomes 9.5, while a blank or
                // unparsable entry such as "x" is saved as null.
                if (!string.IsNullOrWhiteSpace(TxtTajweedScore.Text) && 
                    decimal.TryParse(TxtTajweedScore.Text, out decimal tajweed))
                    tajweedScore = tajweed;

                decimal? fluencyScore = null;
                if (!string.IsNullOrWhiteSpace(TxtFluencyScore.Text) && 
                    decimal.TryParse(TxtFluencyScore.Text, out decimal fluency))
                    fluencyScore = fluency;

                decimal? memorizationScore = null;
                if (!string.IsNullOrWhiteSpace(TxtMemorizationScore.Text) && 
                    decimal.TryParse(TxtMemorizationScore.Text, out decimal memorization))
                    memorizationScore = memorization;

                decimal? overallScore = null;
                if (!string.IsNullOrWhiteSpace(TxtOverallScore.Text) && 
                    decimal.TryParse(TxtOverallScore.Text, out decimal overall))
                    overallScore = overall;

                // Save to database
                var selectedStudent = _selectedStudent;
                var selectedTeacher = (Teacher)CmbTeacher.SelectedItem;
                
                using var context = new QuranDbContext();
                
                // The update path loads a fresh copy of the row by ID in this context and changes
                // that copy, not _existingAssessment. If FindAsync returns null, nothing is marked
                // to save.
                if (_existingAssessment != null)
                {
                    // Update existing assessment
                    var assessment = await context.Assessments.FindAsync(_existingAssessment.AssessmentID);
                    if (assessment != null)
                    {
                        assessment.StudentID = selectedStudent.StudentID;
                        assessment.TeacherID = selectedTeacher.TeacherID;
                        // A cleared date picker falls back to the current time.
                        assessment.AssessmentDate = DpAssessmentDate.SelectedDate ?? DateTime.Now;
                        assessment.TajweedScore = tajweedScore;
                        assessment.FluencyScore = fluencyScore;
                        assessment.MemorizationScore = memorizationScore;
                        assessment.OverallScore = overallScore;
                        // The box shows the Arabic feedback, so the other column takes the text
                        // only where it was empty or held the same text; distinct content stays.
                        if (assessment.FeedbackArabic == null || assessment.Feedback == null ||
                            assessment.Feedback == assessment.FeedbackArabic)
                            assessment.Feedback = TxtFeedback.Text.Trim();
                        assessment.FeedbackArabic = TxtFeedback.Text.Trim();
                    }
                }
                else
                {
                    // Create new assessment
                    var assessment = new Assessment
                    {
                        StudentID = selectedStudent.StudentID,
                        TeacherID = selectedTeacher.TeacherID,
                        AssessmentDate = DpAssessmentDate.SelectedDate ?? DateTime.Now,
                        TajweedScore = tajweedScore,
                        FluencyScore = fluencyScore,
                        MemorizationScore = memorizationScore,
                        OverallScore = overallScore,
                        FeedbackArabic = TxtFeedback.Text.Trim(),
                        Feedback = TxtFeedback.Text.Trim()
                    };
                    
                    context.Assessments.Add(assessment);
                }

                // One SaveChangesAsync commits either the insert or the update.
                await context.SaveChangesAsync();
                
                MessageBox.Show("تم حفظ التقييم بنجاح! ✅", "نجح", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
                
                // Reached only after the save succeeds; any exception goes to the catch, which
                // shows the error and keeps the dialog open.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving assessment");
                MessageBox.Show("خطأ في حفظ التقييم: " + ex.Message, "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false and saves nothing.
            DialogResult = false;
            Close();
        }
    }
}
