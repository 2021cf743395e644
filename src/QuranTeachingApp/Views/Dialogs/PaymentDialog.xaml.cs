/*
 * Records a fee payment for an active student, either creating a new payment or editing one passed
 * to the constructor. Loading waits for the window's Loaded event and fills the student list. It
 * then either copies the existing payment into the controls or sets default dates and a generated
 * receipt number. Choosing a payment type moves the due date and swaps in a preset amount unless
 * the user typed their own. Saving validates input, derives an Arabic label for each coded choice,
 * and updates or inserts the row in a fresh database context.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class PaymentDialog : Window
    {
        /// <summary>
        /// Null when creating; otherwise its values seed the form, and its PaymentID selects the
        /// row to update.
        /// </summary>
        private readonly Payment? _existingPayment;

        public PaymentDialog(Payment? payment = null)
        {
            InitializeComponent();
            _existingPayment = payment;
            // Loading is deferred to the Loaded event so it can run asynchronously once the
            // controls exist.
            Loaded += PaymentDialog_Loaded;
        }

        private async void PaymentDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using var context = new QuranDbContext();

                // Load active students
                var students = await context.Students
                    .Where(s => s.IsActive)
                    .OrderBy(s => s.FirstNameArabic)
                    .ToListAsync();

                // Only active students, sorted by Arabic first name, are offered. The list is
                // bound before LoadPaymentData runs, because that method selects from the combo
                // box's own items.
                CmbStudent.ItemsSource = students;

                if (_existingPayment != null)
                {
                    Title = "تعديل الدفعة";
                    await LoadPaymentData();
                }
                else
                {
                    DpPaymentDate.SelectedDate = DateTime.Now;
                    DpDueDate.SelectedDate = DateTime.Now.AddMonths(1);
                    // A receipt number is generated only for new payments; editing keeps the
                    // stored one.
                    TxtReceiptNumber.Text = GenerateReceiptNumber();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading payment dialog");
                MessageBox.Show("خطأ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task LoadPaymentData()
        {
            if (_existingPayment == null) return;

            using var context = new QuranDbContext();
            var student = await context.Students.FindAsync(_existingPayment.StudentID);
            if (student != null)
            {
                // The selection uses the list item with the same ID, not the student found above,
                // since the combo box holds the instances loaded earlier. An inactive student has
                // no item here, so the selection stays empty and saving asks for a student.
                CmbStudent.SelectedItem = CmbStudent.Items.Cast<Student>().FirstOrDefault(s => s.StudentID == _existingPayment.StudentID);
            }

            // The payment type is set before the amount and dates because its SelectionChanged
            // handler can rewrite both; the assignments after this loop then restore the stored
            // values.
            foreach (ComboBoxItem item in CmbPaymentType.Items)
            {
                if (item.Tag?.ToString() == _existingPayment.PaymentType)
                {
                    CmbPaymentType.SelectedItem = item;
                    break;
                }
            }

            // F2 gives two decimals, so 2000 shows as 2000.00, which no longer equals either
            // preset text that the type handler replaces.
            TxtAmount.Text = _existingPayment.Amount.ToString("F2");
            DpPaymentDate.SelectedDate = _existingPayment.PaymentDate;
            DpDueDate.SelectedDate = _existingPayment.DueDate;

            foreach (ComboBoxItem item in CmbStatus.Items)
            {
                if (item.Tag?.ToString() == _existingPayment.Status)
                {
                    CmbStatus.SelectedItem = item;
                    break;
                }
            }

            foreach (ComboBoxItem item in CmbPaymentMethod.Items)
            {
                if (item.Tag?.ToString() == _existingPayment.PaymentMethod)
                {
                    CmbPaymentMethod.SelectedItem = item;
                    break;
                }
            }

            TxtReceiptNumber.Text = _existingPayment.ReceiptNumber;
            TxtNotes.Text = _existingPayment.Notes;
        }

        private void CmbPaymentType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run during InitializeComponent, before the named controls or a
            // payment date exist, hence the null checks and early return.
            if (CmbPaymentType?.SelectedItem is not ComboBoxItem selectedItem || DpPaymentDate?.SelectedDate == null)
                return;

            var type = selectedItem.Tag?.ToString();

            if (type == "Monthly")
            {
                DpDueDate.SelectedDate = DpPaymentDate.SelectedDate.Value.AddMonths(1);
                // The amount is replaced only when empty or still holding the yearly preset:
                // switching from Yearly with 20000 gives 2000, while a typed 1500 is kept.
                if (string.IsNullOrEmpty(TxtAmount.Text) || TxtAmount.Text == "20000")
                    TxtAmount.Text = "2000";
            }
            else if (type == "Yearly")
            {
                DpDueDate.SelectedDate = DpPaymentDate.SelectedDate.Value.AddYears(1);
                // This mirrors the monthly rule: only an empty box or the monthly preset becomes
                // the yearly preset.
                if (string.IsNullOrEmpty(TxtAmount.Text) || TxtAmount.Text == "2000")
                    TxtAmount.Text = "20000";
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CmbStudent.SelectedItem == null)
                {
                    MessageBox.Show("الرجاء اختيار الطالب", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Parsing uses the current culture; text that fails to parse is rejected, as are
                // zero and negative amounts.
                if (!decimal.TryParse(TxtAmount.Text, out decimal amount) || amount <= 0)
                {
                    MessageBox.Show("الرجاء إدخال مبلغ صحيح", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Both dates are required here, so the later .Value reads always have a date.
                if (!DpPaymentDate.SelectedDate.HasValue || !DpDueDate.SelectedDate.HasValue)
                {
                    MessageBox.Show("الرجاء اختيار التواريخ", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var selectedStudent = (Student)CmbStudent.SelectedItem;
                var paymentType = (CmbPaymentType.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Monthly";
                // Any type other than Monthly, including an unknown tag, gets the yearly label;
                // with nothing selected the type defaults to Monthly.
                var paymentTypeArabic = paymentType == "Monthly" ? "شهري" : "سنوي";

                var status = (CmbStatus.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Pending";
                // Paid and Overdue each have their own label, and every other status, including
                // the Pending default, gets the pending label.
                var statusArabic = status == "Paid" ? "مدفوع" : (status == "Overdue" ? "متأخر" : "بانتظار الدفع");

                var paymentMethod = (CmbPaymentMethod.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Cash";
                // Cash, BankTransfer and Check each map to a label, and any other method tag gets
                // the fourth one.
                var paymentMethodArabic = paymentMethod == "Cash" ? "نقدي" : (paymentMethod == "BankTransfer" ? "تحويل بنكي" : (paymentMethod == "Check" ? "شيك" : "بطاقة"));

                using var context = new QuranDbContext();

                if (_existingPayment != null)
                {
                    var payment = await context.Payments.FindAsync(_existingPayment.PaymentID);
                    if (payment != null)
                    {
                        payment.StudentID = selectedStudent.StudentID;
                        payment.PaymentType = paymentType;
                        payment.PaymentTypeArabic = paymentTypeArabic;
                        payment.Amount = amount;
                        payment.PaymentDate = DpPaymentDate.SelectedDate.Value;
                        payment.DueDate = DpDueDate.SelectedDate.Value;
                        payment.Status = status;
                        payment.StatusArabic = statusArabic;
                        payment.PaymentMethod = paymentMethod;
                        payment.PaymentMethodArabic = paymentMethodArabic;
                        payment.ReceiptNumber = TxtReceiptNumber.Text;
                        payment.Notes = TxtNotes.Text;

                        // PaidDate is stamped only the first time the status is Paid, and is kept
                        // unchanged afterwards.
                        if (status == "Paid" && !payment.PaidDate.HasValue)
                            payment.PaidDate = DateTime.Now;
                    }
                }
                else
                {
                    // CreatedBy records the operating-system account name running the app, and
                    // PaidDate is set only when the new payment is already Paid.
                    var payment = new Payment
                    {
                        StudentID = selectedStudent.StudentID,
                        PaymentType = paymentType,
                        PaymentTypeArabic = paymentTypeArabic,
                        Amount = amount,
                        PaymentDate = DpPaymentDate.SelectedDate.Value,
                        DueDate = DpDueDate.SelectedDate.Value,
                        Status = status,
                        StatusArabic = statusArabic,
                        PaymentMethod = paymentMethod,
                        PaymentMethodArabic = paymentMethodArabic,
                        ReceiptNumber = TxtReceiptNumber.Text,
                        Notes = TxtNotes.Text,
                        CreatedDate = DateTime.Now,
                        CreatedBy = Environment.UserName,
                        PaidDate = (status == "Paid") ? DateTime.Now : null
                    };

                    context.Payments.Add(payment);
                }

                await context.SaveChangesAsync();
                MessageBox.Show("تم حفظ الدفعة بنجاح! ✅", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving payment");
                MessageBox.Show("خطأ في حفظ الدفعة: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private string GenerateReceiptNumber()
        {
            // Built from the local clock as REC-yyyyMMdd-HHmmss, so two receipts generated within
            // the same second get the same text.
            return $"REC-{DateTime.Now:yyyyMMdd}-{DateTime.Now:HHmmss}";
        }
    }
}
