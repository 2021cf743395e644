/*
 * Takes a new password twice for the given user ID and passes it to
 * AuthService.ChangePasswordAsync. The checks run in order (not blank, both entries equal, at
 * least six characters), and the first failing one shows a warning and stops. The dialog closes
 * with true only when the service reports success.
 */
using System;
using System.Windows;
using QuranTeachingApp.Services;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class ChangePasswordDialog : Window
    {
        private readonly int _userId;

        public ChangePasswordDialog(int userId, string userName)
        {
            InitializeComponent();
            _userId = userId;
            TxtUserName.Text = "المستخدم: " + userName;
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtNewPassword.Password))
            {
                MessageBox.Show("الرجاء إدخال كلمة المرور الجديدة", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (TxtNewPassword.Password != TxtConfirmPassword.Password)
            {
                MessageBox.Show("كلمة المرور غير متطابقة", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Six counts characters of the string, so "abc123" passes and "abc12" fails.
            if (TxtNewPassword.Password.Length < 6)
            {
                MessageBox.Show("كلمة المرور يجب أن تكون 6 أحرف على الأقل", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var authService = AuthService.Instance;
            var success = await authService.ChangePasswordAsync(_userId, TxtNewPassword.Password);
            
            if (success)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                // On failure the dialog stays open so the user can try again.
                MessageBox.Show("فشل في تغيير كلمة المرور", "خطأ", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
