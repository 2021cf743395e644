/*
 * Shows a form for recording a zakat collection, or for editing one when a record is passed in.
 * The constructor fills the two combo boxes from the lists on ZakatCollection and selects their
 * first entries, then overwrites the fields with the passed record's values. Saving validates the
 * amount first. It then either loads the stored row by id or creates a new one with a time-based
 * receipt number, copies the form into it and commits.
 */
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using System.Windows;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class ZakatDialog : Window
    {
        private readonly ZakatCollection? _existingZakat;

        /// <summary>
        /// Passing null starts the form in create mode. The passed object is only read; edits are
        /// applied to a fresh copy loaded in BtnSave_Click.
        /// </summary>
        public ZakatDialog(ZakatCollection? zakat = null)
        {
            InitializeComponent();
            _existingZakat = zakat;
            InitializeForm();

            if (_existingZakat != null)
            {
                this.Title = "تعديل زكاة";
                TxtContributorName.Text = _existingZakat.ContributorName;
                TxtAmount.Text = _existingZakat.Amount.ToString();
                DpCollectionDate.SelectedDate = _existingZakat.CollectionDate;
                TxtPhone.Text = _existingZakat.Phone;
                TxtNotes.Text = _existingZakat.Notes ?? "";

                // تحديد نوع الزكاة
                CmbZakatType.SelectedItem = _existingZakat.ZakatType;
                CmbDistributionStatus.SelectedItem = _existingZakat.DistributionStatus;
            }
        }

        private void InitializeForm()
        {
            // This is the default for a new record; in edit mode the constructor replaces it with
            // the stored date.
            DpCollectionDate.SelectedDate = DateTime.Now;

            // أنواع الزكاة
            CmbZakatType.ItemsSource = ZakatCollection.ZakatTypes.Select(z => z.Arabic).ToList();
            CmbZakatType.SelectedIndex = 0;

            // حالة التوزيع
            CmbDistributionStatus.ItemsSource = ZakatCollection.DistributionStatuses;
            CmbDistributionStatus.SelectedIndex = 0;
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Rejects text that does not parse and any value of zero or below, such as "abc", "0"
            // or "-5".
            if (!decimal.TryParse(TxtAmount.Text, out decimal amount) || amount <= 0)
            {
                MessageBox.Show("الرجاء إدخال مبلغ صحيح", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using var context = new QuranDbContext();
                
                // These fallbacks are used only when no item is selected.
                var zakatType = CmbZakatType.SelectedItem?.ToString() ?? "زكاة المال";
                var distributionStatus = CmbDistributionStatus.SelectedItem?.ToString() ?? "لم يتم التوزيع";

                ZakatCollection zakat;
                if (_existingZakat != null)
                {
                    // If the row was deleted meanwhile, the throw is reported below and the dialog
                    // stays open.
                    zakat = await context.ZakatCollections.FindAsync(_existingZakat.ZakatID) ?? throw new InvalidOperationException("السجل غير موجود، ربما تم حذفه");
                }
                else
                {
                    zakat = new ZakatCollection();
                    // Set only for new records, so an edited record keeps its receipt number. The
                    // format gives ZKT- followed by 14 digits, running from year down to second.
                    zakat.ReceiptNumber = $"ZKT-{DateTime.Now:yyyyMMddHHmmss}";
                    context.ZakatCollections.Add(zakat);
                }

                // A blank name is stored as مجهول rather than as an empty string.
                zakat.ContributorName = string.IsNullOrWhiteSpace(TxtContributorName.Text) ? "مجهول" : TxtContributorName.Text;
                zakat.Amount = amount;
                zakat.ZakatType = zakatType;
                // A cleared date picker falls back to the current time.
                zakat.CollectionDate = DpCollectionDate.SelectedDate ?? DateTime.Now;
                zakat.DistributionStatus = distributionStatus;
                zakat.Phone = TxtPhone.Text;
                zakat.Notes = TxtNotes.Text;

                await context.SaveChangesAsync();
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error saving zakat");
                MessageBox.Show($"خطأ في الحفظ: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
