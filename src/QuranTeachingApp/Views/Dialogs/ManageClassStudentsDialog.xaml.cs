/*
 * Manages which students belong to one class: a list shows active students not yet enrolled, and a
 * grid shows the class's current enrollment rows. LoadStudents runs both queries through the
 * dialog's own context and is rerun after each successful add or remove, so both lists and the
 * counter follow the database. Adding inserts one ClassStudent per selected student after a
 * capacity check the user may override. Removing deletes one enrollment row, and a failed save
 * clears the change tracker so the failed changes are not repeated. The context is disposed when
 * the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Serilog;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;

namespace QuranTeachingApp.Views.Dialogs
{
    /// <summary>
    /// Manage Class Students Dialog
    /// Dialog for adding/removing students from a class
    /// </summary>
    public partial class ManageClassStudentsDialog : Window
    {
        private readonly QuranDbContext _context;
        /// <summary>
        /// The caller's class object: its MaxStudents and Teacher are read from this instance and
        /// never reloaded; a null Teacher shows the fallback text in the header.
        /// </summary>
        private readonly Class _selectedClass;

        public ManageClassStudentsDialog(Class selectedClass)
        {
            InitializeComponent();
            _context = new QuranDbContext();
            _selectedClass = selectedClass;

            TxtClassName.Text = $"إدارة طلاب: {_selectedClass.ClassNameArabic ?? _selectedClass.ClassName}";
            TxtClassInfo.Text = $"المعلم: {_selectedClass.Teacher?.FullName ?? "غير محدد"} | الحد الأقصى: {_selectedClass.MaxStudents} طالب";

            Loaded += ManageClassStudentsDialog_Loaded;
        }

        private async void ManageClassStudentsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadStudents();
        }

        /// <summary>
        /// Enrolled rows include Student for the grid and the removal prompt, and are not filtered
        /// by IsActive. Available means active and not enrolled: with active A, B and C and A
        /// enrolled, the list shows B and C.
        /// </summary>
        private async Task LoadStudents()
        {
            try
            {
                var allStudents = await _context.Students
                    .Where(s => s.IsActive)
                    .OrderBy(s => s.FirstName)
                    .ToListAsync();

                var enrolledStudentsList = await _context.ClassStudents
                    .Include(cs => cs.Student)
                    .Where(cs => cs.ClassID == _selectedClass.ClassID)
                    .ToListAsync();

                // A HashSet makes each membership test constant time while filtering all students.
                var enrolledStudentIds = enrolledStudentsList.Select(cs => cs.StudentID).ToHashSet();
                var availableStudentsList = allStudents.Where(s => !enrolledStudentIds.Contains(s.StudentID)).ToList();

                LstAvailableStudents.ItemsSource = availableStudentsList;
                DgCurrentStudents.ItemsSource = enrolledStudentsList;

                UpdateStudentCount(enrolledStudentsList.Count);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading students");
                MessageBox.Show($"خطأ في تحميل الطلاب: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The counter turns red once the class is full: with MaxStudents 20, a count of 20 or more
        /// is red and 19 is gray.
        /// </summary>
        private void UpdateStudentCount(int count)
        {
            TxtStudentCount.Text = $"{count} طالب من {_selectedClass.MaxStudents}";

            if (count >= _selectedClass.MaxStudents)
            {
                TxtStudentCount.Foreground = System.Windows.Media.Brushes.Red;
            }
            else
            {
                TxtStudentCount.Foreground = System.Windows.Media.Brushes.Gray;
            }
        }

        private async void BtnAddStudents_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedStudents = LstAvailableStudents.SelectedItems.Cast<Student>().ToList();

                if (!selectedStudents.Any())
                {
                    MessageBox.Show("الرجاء اختيار طالب واحد على الأقل من القائمة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The count is read from the database rather than the grid. Example: max 20,
                // current 18, three selected gives 21 > 20, so the user must confirm with Yes to
                // go on.
                var currentCount = await _context.ClassStudents
                    .CountAsync(cs => cs.ClassID == _selectedClass.ClassID);

                if (currentCount + selectedStudents.Count > _selectedClass.MaxStudents)
                {
                    var result = MessageBox.Show(
                        $"تحذير: إضافة هؤلاء الطلاب سيتجاوز الحد الأقصى للفصل ({_selectedClass.MaxStudents} طالب).\n" +
                        $"العدد الحالي: {currentCount}\n" +
                        $"العدد بعد الإضافة: {currentCount + selectedStudents.Count}\n\n" +
                        "هل تريد المتابعة؟",
                        "تجاوز الحد الأقصى",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (result != MessageBoxResult.Yes)
                        return;
                }

                // No duplicate check is needed because the list offers only students not enrolled;
                // all new rows are written by one SaveChangesAsync.
                foreach (var student in selectedStudents)
                {
                    var classStudent = new ClassStudent
                    {
                        ClassID = _selectedClass.ClassID,
                        StudentID = student.StudentID,
                        EnrollmentDate = DateTime.Now,
                        Status = "Active"
                    };
                    _context.ClassStudents.Add(classStudent);
                }

                await _context.SaveChangesAsync();

                MessageBox.Show(
                    $"تمت إضافة {selectedStudents.Count} طالب بنجاح! ✅",
                    "نجح",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // Reloading moves the added students from the list into the grid and updates the
                // counter.
                await LoadStudents();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error adding students to class");
                // The failed rows must not stay tracked as Added, or the next save would insert them
                // again; the grid's rows are re-attached by the next Remove or reload.
                _context.ChangeTracker.Clear();
                MessageBox.Show($"خطأ في إضافة الطلاب: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void BtnRemoveStudent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected row is an entity tracked by this context, or attached again by Remove
                // after a failed save cleared the tracker, so Remove needs no extra lookup. Only
                // the enrollment row is deleted, never the Student.
                if (DgCurrentStudents.SelectedItem is ClassStudent selectedEnrollment)
                {
                    var result = MessageBox.Show(
                        $"هل أنت متأكد من إزالة الطالب '{selectedEnrollment.Student.FullName}' من الفصل؟\n\nملاحظة: هذا لن يحذف الطالب من النظام، فقط سيزيله من هذا الفصل.",
                        "تأكيد الإزالة",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _context.ClassStudents.Remove(selectedEnrollment);
                        await _context.SaveChangesAsync();

                        MessageBox.Show(
                            "تمت إزالة الطالب من الفصل بنجاح! ✅",
                            "نجح",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);

                        // Reloading rebuilds both lists, so the removed student shows up again
                        // among the available students.
                        await LoadStudents();
                    }
                }
                else
                {
                    MessageBox.Show("الرجاء اختيار طالب من القائمة لإزالته", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error removing student from class");
                // A failed removal must not stay tracked as Deleted for the next save.
                _context.ChangeTracker.Clear();
                MessageBox.Show($"خطأ في إزالة الطالب: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Returns true even when nothing changed, since each add or remove has already been
            // saved.
            DialogResult = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Disposed after the window closes; loaded rows are no longer tracked by any context.
            _context?.Dispose();
        }
    }
}
