/*
 * Settings page that loads school details from the key/value Settings table into the form, lets
 * the user pick a logo, and writes every field back as a row. It also manages backups, which are
 * plain file copies of the database file kept in a Backups folder in the user's application data
 * directory. The backups are listed newest first and can be restored over the live file or
 * deleted. On load, settings are read first and the backup list is built second. Each list item
 * carries its file's full path in Tag, which restore and delete read back. _selectedLogoPath is
 * shared by load, browse and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.EntityFrameworkCore;
using Serilog;
using QuranTeachingApp.Data;

namespace QuranTeachingApp.Views.Pages
{
    public partial class SettingsPage : Page
    {
        /// <summary>
        /// Logo chosen for the next save, set from the stored LogoPath on load or from the browse
        /// dialog; when empty, save writes an empty LogoPath.
        /// </summary>
        private string _selectedLogoPath = string.Empty;
        /// <summary>
        /// Backup folder under the per-user application data directory; listing, backup and
        /// open-folder each create it if it is missing.
        /// </summary>
        private readonly string _backupFolderPath;
        /// <summary>
        /// Live database file that backup copies from and restore overwrites.
        /// </summary>
        private readonly string _dbPath;

        public SettingsPage()
        {
            InitializeComponent();
            // Both paths share one per-user base, giving ...\QuranTeachingApp\quran_teaching.db
            // and ...\QuranTeachingApp\Backups.
            var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuranTeachingApp");
            _dbPath = Path.Combine(appDataPath, "quran_teaching.db");
            _backupFolderPath = Path.Combine(appDataPath, "Backups");
            Loaded += SettingsPage_Loaded;
        }

        /// <summary>
        /// async void because it is an event handler. LoadSettings catches its own exceptions, so
        /// the backup list still loads if reading settings fails.
        /// </summary>
        private async void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadSettings();
            LoadBackupList();
        }

        /// <summary>
        /// Rebuilds the list from scratch on every call, so it can be called again after any change
        /// to the folder.
        /// </summary>
        private void LoadBackupList()
        {
            try
            {
                BackupListBox.Items.Clear();
                // A missing folder is created and the method returns early, leaving the list empty
                // without the placeholder item.
                if (!Directory.Exists(_backupFolderPath))
                {
                    Directory.CreateDirectory(_backupFolderPath);
                    return;
                }

                // Only *.db files directly inside the folder are listed, ordered by file creation
                // time rather than by the timestamp in the name.
                var files = Directory.GetFiles(_backupFolderPath, "*.db")
                    .Select(f => new FileInfo(f))
                    .OrderByDescending(f => f.CreationTime)
                    .ToList();

                foreach (var file in files)
                {
                    // Size uses integer division, so 1,500 bytes shows as 1 and anything under
                    // 1,024 bytes shows as 0.
                    var displayName = $"{file.Name} - {file.CreationTime:yyyy-MM-dd HH:mm} - ({file.Length / 1024} كيلوبايت)";
                    // Tag holds the full path that restore and delete rely on to locate the file.
                    BackupListBox.Items.Add(new ListBoxItem
                    {
                        Content = displayName,
                        Tag = file.FullName
                    });
                }

                if (files.Count == 0)
                {
                    // The placeholder has no Tag, so restore and delete treat it as no selection.
                    BackupListBox.Items.Add(new ListBoxItem { Content = "لا توجد نسخ احتياطية", IsEnabled = false });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading backup list");
            }
        }

        /// <summary>
        /// Copies the live database file to a new timestamped file in the backup folder, then
        /// refreshes the list.
        /// </summary>
        private void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Directory.Exists(_backupFolderPath))
                {
                    Directory.CreateDirectory(_backupFolderPath);
                }

                // The name has one-second resolution; two backups in the same second share a name,
                // and the overwrite flag lets the second replace the first.
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                var backupFileName = $"backup_{timestamp}.db";
                var backupFilePath = Path.Combine(_backupFolderPath, backupFileName);

                // CRITICAL: Close all database connections first
                using (var context = new QuranDbContext())
                {
                    context.Database.CloseConnection();
                }

                // If the database file is absent, nothing is copied and the list is not refreshed.
                if (File.Exists(_dbPath))
                {
                    File.Copy(_dbPath, backupFilePath, true);
                    MessageBox.Show($"تم إنشاء النسخة الاحتياطية بنجاح! ✅\n\n{backupFileName}", "نجاح",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    // Refresh so the new backup appears at the top.
                    LoadBackupList();
                }
                else
                {
                    MessageBox.Show("لم يتم العثور على قاعدة البيانات!", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error creating backup");
                MessageBox.Show("خطأ في إنشاء النسخة الاحتياطية: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces the live database file with the selected backup. It needs a selected item whose
        /// Tag is a path and a Yes answer. Nothing is reloaded here; the success message asks the
        /// user to restart.
        /// </summary>
        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BackupListBox.SelectedItem is ListBoxItem selectedItem && selectedItem.Tag is string backupPath)
                {
                    var result = MessageBox.Show(
                        $"هل أنت متأكد من استعادة هذه النسخة الاحتياطية؟\n\n" +
                        $"⚠️ سيتم استبدال قاعدة البيانات الحالية!\n\n" +
                        $"يُنصح بإنشاء نسخة احتياطية قبل الاستعادة.",
                        "تأكيد الاستعادة",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Close all database connections
                        using (var context = new QuranDbContext())
                        {
                            context.Database.CloseConnection();
                        }

                        // The file may have been removed outside the app since the list was built,
                        // so its existence is checked again before copying.
                        if (File.Exists(backupPath))
                        {
                            // The overwrite flag replaces the current database file in place.
                            File.Copy(backupPath, _dbPath, true);
                            MessageBox.Show("تم استعادة قاعدة البيانات بنجاح! ✅\n\nيُرجى إعادة تشغيل البرنامج لتطبيق التغييرات.",
                                "نجاح", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("لم يتم العثور على ملف النسخة الاحتياطية!", "خطأ",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("الرجاء اختيار نسخة احتياطية من القائمة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error restoring backup");
                MessageBox.Show("خطأ في استعادة النسخة الاحتياطية: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Follows the same steps as restore: selection with a path Tag, confirmation, then an
        /// existence check. The list is refreshed only after a file is actually deleted.
        /// </summary>
        private void BtnDeleteBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BackupListBox.SelectedItem is ListBoxItem selectedItem && selectedItem.Tag is string backupPath)
                {
                    var result = MessageBox.Show(
                        $"هل أنت متأكد من حذف هذه النسخة الاحتياطية؟\n\n" +
                        $"⚠️ لا يمكن التراجع عن هذا الإجراء!",
                        "تأكيد الحذف",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning);

                    if (result == MessageBoxResult.Yes)
                    {
                        if (File.Exists(backupPath))
                        {
                            File.Delete(backupPath);
                            MessageBox.Show("تم حذف النسخة الاحتياطية بنجاح! ✅", "نجاح",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                            LoadBackupList();
                        }
                        else
                        {
                            MessageBox.Show("لم يتم العثور على ملف النسخة الاحتياطية!", "خطأ",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("الرجاء اختيار نسخة احتياطية من القائمة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error deleting backup");
                MessageBox.Show("خطأ في حذف النسخة الاحتياطية: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnOpenBackupFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder is created first so the shell always has an existing folder to open.
                if (!Directory.Exists(_backupFolderPath))
                {
                    Directory.CreateDirectory(_backupFolderPath);
                }

                // Open folder in Windows Explorer
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _backupFolderPath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error opening backup folder");
                MessageBox.Show("خطأ في فتح مجلد النسخ الاحتياطية: " + ex.Message, "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads all settings rows in one query and fills each control by key; a missing key leaves
        /// its control empty.
        /// </summary>
        private async Task LoadSettings()
        {
            try
            {
                using var context = new QuranDbContext();
                
                var settings = await context.Settings.ToListAsync();
                
                TxtSchoolName.Text = GetSettingValue(settings, "SchoolName");
                TxtAddress.Text = GetSettingValue(settings, "Address");
                TxtPhone.Text = GetSettingValue(settings, "Phone");
                TxtMobile.Text = GetSettingValue(settings, "Mobile");
                TxtEmail.Text = GetSettingValue(settings, "Email");
                TxtFacebook.Text = GetSettingValue(settings, "Facebook");
                TxtAccreditationNumber.Text = GetSettingValue(settings, "AccreditationNumber");
                // Checked only for the exact string "True", which is what saving a checked box
                // writes; an unchecked box saves "False" and an indeterminate one saves an empty
                // string.
                ChkShowAccreditation.IsChecked = GetSettingValue(settings, "ShowAccreditation") == "True";
                
                var logoPath = GetSettingValue(settings, "LogoPath");
                // A stored path whose file no longer exists is ignored, so _selectedLogoPath stays
                // empty and the next save clears LogoPath.
                if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
                {
                    TxtLogoPath.Text = logoPath;
                    _selectedLogoPath = logoPath;
                    LoadLogoImage(logoPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading settings");
                MessageBox.Show("خطأ في تحميل الإعدادات: " + ex.Message, "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Takes the first row with a matching key, so if a key is duplicated the first one wins. A
        /// missing row or a null value gives an empty string.
        /// </summary>
        private string GetSettingValue(List<Models.Setting> settings, string key)
        {
            return settings.FirstOrDefault(s => s.SettingKey == key)?.SettingValue ?? string.Empty;
        }

        /// <summary>
        /// State changes only when the user confirms the dialog; cancelling keeps the previous
        /// logo.
        /// </summary>
        private void BtnBrowseLogo_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "صور (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg",
                Title = "اختر شعار المدرسة"
            };

            if (dialog.ShowDialog() == true)
            {
                _selectedLogoPath = dialog.FileName;
                TxtLogoPath.Text = dialog.FileName;
                LoadLogoImage(dialog.FileName);
            }
        }

        /// <summary>
        /// Shows the image at the given path in the preview. Failures are only logged and the
        /// preview keeps its previous image.
        /// </summary>
        private void LoadLogoImage(string path)
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not held open
                // afterwards and save can later overwrite it.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                // new Uri needs an absolute path; the paths passed in come from the dialog or from
                // the application base directory.
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
                ImgLogo.Source = bitmap;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading logo image");
            }
        }

        /// <summary>
        /// Rejects a blank school name, copies the logo into the application folder, stages all
        /// nine settings on one context, and commits them with a single save.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtSchoolName.Text))
            {
                MessageBox.Show("الرجاء إدخال اسم المدرسة", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                using var context = new QuranDbContext();

                // Copy logo to application directory if changed
                string finalLogoPath = _selectedLogoPath;
                // The logo is stored under Images\School in the application base directory as
                // "logo" plus the original extension, so C:\pics\crest.PNG becomes
                // ...\Images\School\logo.PNG. An earlier logo with a different extension stays on
                // disk.
                if (!string.IsNullOrEmpty(_selectedLogoPath) && File.Exists(_selectedLogoPath))
                {
                    var imagesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "School");
                    Directory.CreateDirectory(imagesPath);
                    
                    var fileName = "logo" + Path.GetExtension(_selectedLogoPath);
                    finalLogoPath = Path.Combine(imagesPath, fileName);
                    
                    // After a reload the selected path already is that stored file, and copying a
                    // file onto itself would throw, so the copy is skipped.
                    if (_selectedLogoPath != finalLogoPath)
                    {
                        File.Copy(_selectedLogoPath, finalLogoPath, true);
                    }
                }

                // Each call only stages a change on the context; nothing reaches the database
                // until SaveChangesAsync.
                await SaveSetting(context, "SchoolName", TxtSchoolName.Text);
                await SaveSetting(context, "Address", TxtAddress.Text);
                await SaveSetting(context, "Phone", TxtPhone.Text);
                await SaveSetting(context, "Mobile", TxtMobile.Text);
                await SaveSetting(context, "Email", TxtEmail.Text);
                await SaveSetting(context, "Facebook", TxtFacebook.Text);
                await SaveSetting(context, "AccreditationNumber", TxtAccreditationNumber.Text);
                await SaveSetting(context, "ShowAccreditation", ChkShowAccreditation.IsChecked.ToString());
                await SaveSetting(context, "LogoPath", finalLogoPath);

                await context.SaveChangesAsync();
                
                MessageBox.Show("تم حفظ الإعدادات بنجاح! ✅", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving settings");
                MessageBox.Show("خطأ في حفظ الإعدادات: " + ex.Message, "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Updates the row with the given key, or adds one if none exists. The lookup queries the
        /// database, which is why each key is saved only once per context before the commit. New
        /// rows get Category "School"; existing rows keep their category.
        /// </summary>
        private async Task SaveSetting(QuranDbContext context, string key, string value)
        {
            var setting = await context.Settings.FirstOrDefaultAsync(s => s.SettingKey == key);
            
            if (setting == null)
            {
                setting = new Models.Setting { SettingKey = key, Category = "School" };
                context.Settings.Add(setting);
            }

            // Ensure SettingValue is never null
            setting.SettingValue = value ?? string.Empty;
        }
    }
}
