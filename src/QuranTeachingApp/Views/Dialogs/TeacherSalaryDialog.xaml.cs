/*
 * Records or edits one teacher salary payment. The constructor fills the month, year and payment
 * date with current defaults. The Loaded handler then queries teachers and, in edit mode,
 * overwrites those defaults with the stored salary's values. Save requires a teacher and a
 * positive amount. It writes the month as the combo index plus one, the year from the year combo
 * and the payment method text through a new database context, then closes with a true result;
 * failures are logged and shown, and the dialog stays open.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using Serilog;

namespace QuranTeachingApp.Views.Dialogs;

public partial class TeacherSalaryDialog : Window
{
    /// <summary>
    /// Null means create mode; in edit mode only SalaryID, TeacherID and the stored values used to
    /// fill the form are read.
    /// </summary>
    private readonly TeacherSalary? _existingSalary;

    public TeacherSalaryDialog(TeacherSalary? salary = null)
    {
        InitializeComponent();
        _existingSalary = salary;
        
        InitializeForm();
        // The teacher query runs after the window appears, so edit values replace the defaults set
        // just above.
        Loaded += Dialog_Loaded;
    }

    private void InitializeForm()
    {
        // Setup Month ComboBox
        var months = new[]
        {
            "يناير", "فبراير", "مارس", "أبريل", "مايو", "يونيو",
            "يوليو", "أغسطس", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر"
        };
        CmbMonth.ItemsSource = months;
        // Index 0 to 11 is the month number minus one, e.g. month 3 is index 2; save adds the one
        // back.
        CmbMonth.SelectedIndex = DateTime.Now.Month - 1;

        // Setup Year ComboBox
        var years = Enumerable.Range(2020, DateTime.Now.Year - 2020 + 2).ToList();
        // Count is current year minus 2020 plus 2, so for current year Y the list runs from 2020
        // through Y+1.
        CmbYear.ItemsSource = years;
        // SelectedItem finds the matching entry because boxed ints compare equal by value.
        CmbYear.SelectedItem = DateTime.Now.Year;
        
        // Setup Payment Date
        DpPaymentDate.SelectedDate = DateTime.Now;
    }

    private async void Dialog_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            using var context = new QuranDbContext();

            // Load Teachers: the active ones, and in edit mode the salary's own teacher even when
            // inactive, so it stays selected.
            var salaryTeacherId = _existingSalary?.TeacherID;
            // Ordered by Arabic first name for display.
            var teachers = await context.Teachers
                .Where(t => t.IsActive || t.TeacherID == salaryTeacherId)
                .OrderBy(t => t.FirstNameArabic)
                .ToListAsync();

            CmbTeacher.ItemsSource = teachers;

            // If editing existing salary
            if (_existingSalary != null)
            {
                Title = "تعديل راتب";
                CmbTeacher.SelectedValue = _existingSalary.TeacherID;
                
                // Manual selection to ensure binding works
                foreach(var t in teachers) 
                {
                    // Matched by TeacherID, because the listed entities come from this context and
                    // are not the object the salary references.
                    if(t.TeacherID == _existingSalary.TeacherID)
                    {
                        CmbTeacher.SelectedItem = t;
                        break;
                    }
                }

                // A stored month of 1 to 12 becomes index 0 to 11.
                CmbMonth.SelectedIndex = _existingSalary.Month - 1;
                CmbYear.SelectedItem = _existingSalary.Year;
                TxtAmount.Text = _existingSalary.Amount.ToString();
                DpPaymentDate.SelectedDate = _existingSalary.PaymentDate;
                TxtNotes.Text = _existingSalary.Notes ?? "";
                
                // Set payment method
                foreach (System.Windows.Controls.ComboBoxItem item in CmbPaymentMethod.Items)
                {
                    // Matched by displayed text against PaymentMethodArabic, the same text save
                    // writes into both method fields.
                    if (item.Content?.ToString() == _existingSalary.PaymentMethodArabic)
                    {
                        CmbPaymentMethod.SelectedItem = item;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The failure is shown. The dialog stays open with an empty teacher list, so save is
            // rejected at validation.
            Log.Error(ex, "Error loading dialog data");
            MessageBox.Show($"خطأ في تحميل البيانات: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Validation
            if (CmbTeacher.SelectedItem == null)
            {
                MessageBox.Show("الرجاء اختيار المعلم", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Parsing follows the current culture, and zero or negative amounts are rejected along
            // with non-numbers.
            if (!decimal.TryParse(TxtAmount.Text, out decimal amount) || amount <= 0)
            {
                MessageBox.Show("الرجاء إدخال مبلغ صحيح", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using var context = new QuranDbContext();

            // Null was ruled out by the check above; the null-forgiving uses below rely on each
            // list item being a Teacher.
            var teacher = CmbTeacher.SelectedItem as Teacher;
            var paymentMethodItem = CmbPaymentMethod.SelectedItem as System.Windows.Controls.ComboBoxItem;
            // With no method selected, a fixed default text is stored.
            var paymentMethod = paymentMethodItem?.Content?.ToString() ?? "نقدي";

            if (_existingSalary != null)
            {
                // Update existing
                var salary = await context.TeacherSalaries.FindAsync(_existingSalary.SalaryID);
                if (salary != null)
                {
                    // The teacher can be changed in edit mode, moving the payment to another
                    // teacher.
                    salary.TeacherID = teacher!.TeacherID;
                    salary.Month = CmbMonth.SelectedIndex + 1;
                    // Unboxes the selected year, so a year must be selected.
                    salary.Year = (int)CmbYear.SelectedItem;
                    salary.Amount = amount;
                    salary.PaymentDate = DpPaymentDate.SelectedDate ?? DateTime.Now;
                    salary.PaymentMethod = paymentMethod;
                    salary.PaymentMethodArabic = paymentMethod;
                    salary.Notes = TxtNotes.Text;
                }
                // A row deleted elsewhere is reported by the catch below, and the dialog stays open.
                else throw new InvalidOperationException("السجل غير موجود، ربما تم حذفه");
            }
            else
            {
                // Create new
                var salary = new TeacherSalary
                {
                    TeacherID = teacher!.TeacherID,
                    Month = CmbMonth.SelectedIndex + 1,
                    Year = (int)CmbYear.SelectedItem,
                    Amount = amount,
                    PaymentDate = DpPaymentDate.SelectedDate ?? DateTime.Now,
                    PaymentMethod = paymentMethod,
                    PaymentMethodArabic = paymentMethod,
                    Notes = TxtNotes.Text
                };
                context.TeacherSalaries.Add(salary);
            }

            // One SaveChangesAsync commits either the insert or the tracked changes.
            await context.SaveChangesAsync();

            // A true result tells the caller that a salary was saved.
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error saving salary");
            MessageBox.Show($"خطأ في الحفظ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
