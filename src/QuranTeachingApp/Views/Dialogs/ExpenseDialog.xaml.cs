/*
 * Shows a modal form that creates a new expense or edits one passed in. The category list is built
 * in code from Expense.Categories: each item shows the icon and Arabic label and carries the
 * category key in its Tag. The edit path selects a category by that key. Saving validates the
 * category, description and amount, then loads or adds the entity in a fresh database context and
 * writes the controls back. It closes with a true dialog result only on success.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class ExpenseDialog : Window
    {
        private readonly Expense? _existingExpense;

        public ExpenseDialog(Expense? expense = null)
        {
            InitializeComponent();
            _existingExpense = expense;
            // This must run before the edit block, which searches the items this method creates.
            InitializeForm();

            if (_existingExpense != null)
            {
                Title = "تعديل مصروف";
                // The category is matched by its Tag key, not its display text. If nothing
                // matches, the first item preselected by InitializeForm stays selected.
                for (int i = 0; i < CmbCategory.Items.Count; i++)
                {
                    if ((CmbCategory.Items[i] as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() == _existingExpense.Category)
                    {
                        CmbCategory.SelectedIndex = i;
                        break;
                    }
                }
                TxtDescription.Text = _existingExpense.Description;
                TxtAmount.Text = _existingExpense.Amount.ToString();
                DpExpenseDate.SelectedDate = _existingExpense.ExpenseDate;
                TxtReceiptNumber.Text = _existingExpense.ReceiptNumber;
                TxtNotes.Text = _existingExpense.Notes ?? "";

                // Unlike the category, the payment method is matched by its displayed text.
                foreach (System.Windows.Controls.ComboBoxItem item in CmbPaymentMethod.Items)
                {
                    if (item.Content?.ToString() == _existingExpense.PaymentMethod)
                    {
                        CmbPaymentMethod.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void InitializeForm()
        {
            DpExpenseDate.SelectedDate = DateTime.Now;
            
            // Clearing first means any items already in the combo are replaced by the category
            // list.
            CmbCategory.Items.Clear();
            foreach (var cat in Expense.Categories)
            {
                CmbCategory.Items.Add(new System.Windows.Controls.ComboBoxItem
                {
                    Content = $"{cat.Icon} {cat.Arabic}",
                    Tag = cat.Key
                });
            }
            // Preselects the first category, so a new expense starts with one.
            CmbCategory.SelectedIndex = 0;
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (CmbCategory.SelectedItem == null)
            {
                MessageBox.Show("الرجاء اختيار الفئة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(TxtDescription.Text))
            {
                MessageBox.Show("الرجاء إدخال الوصف", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!decimal.TryParse(TxtAmount.Text, out decimal amount) || amount <= 0)
            {
                MessageBox.Show("الرجاء إدخال مبلغ صحيح", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using var db = new QuranDbContext();
                
                // The key comes from the Tag set in InitializeForm; a fixed fallback key is used
                // if the Tag is missing.
                var categoryKey = (CmbCategory.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag?.ToString() ?? "Other";
                var category = Expense.Categories.FirstOrDefault(c => c.Key == categoryKey);
                var paymentMethod = (CmbPaymentMethod.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content?.ToString() ?? "نقدي";

                Expense expense;
                if (_existingExpense != null)
                {
                    // If the row was deleted, the throw is reported below and the dialog stays open.
                    expense = await db.Expenses.FindAsync(_existingExpense.ExpenseID) ?? throw new InvalidOperationException("السجل غير موجود، ربما تم حذفه");
                }
                else
                {
                    expense = new Expense();
                    db.Expenses.Add(expense);
                }

                expense.Category = categoryKey;
                // The Arabic label is copied from the category list rather than from the combo
                // text, which would carry the icon prefix.
                expense.CategoryArabic = category.Arabic;
                expense.Description = TxtDescription.Text;
                expense.Amount = amount;
                expense.ExpenseDate = DpExpenseDate.SelectedDate ?? DateTime.Now;
                expense.PaymentMethod = paymentMethod;
                // The receipt number is stored exactly as typed, and no number is generated here.
                expense.ReceiptNumber = TxtReceiptNumber.Text;
                expense.Notes = TxtNotes.Text;

                await db.SaveChangesAsync();

                // This is reached only after SaveChangesAsync succeeds. Failures are logged and
                // shown, and they leave the dialog open.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error saving expense");
                MessageBox.Show($"خطأ في الحفظ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing has been written at this point, because every database change happens inside
            // the save handler.
            DialogResult = false;
            Close();
        }
    }
}
