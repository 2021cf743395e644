using System.Windows;
using QuranTeachingApp.Services;
using Serilog;

namespace QuranTeachingApp.Views;

public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        InitializeComponent();
        Loaded += (_, _) => TxtUsername.Focus();
    }

    /// <summary>
    /// A good login opens the main window before this one closes, so the program always has an
    /// open window. A refused one leaves this window open.
    /// </summary>
    private async void BtnLogin_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtUsername.Text) || string.IsNullOrEmpty(TxtPassword.Password))
        {
            MessageBox.Show("الرجاء إدخال اسم المستخدم وكلمة المرور", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            if (await AuthService.Instance.LoginAsync(TxtUsername.Text.Trim(), TxtPassword.Password))
            {
                new MainWindow().Show();
                Close();
            }
            else
            {
                MessageBox.Show("اسم المستخدم أو كلمة المرور غير صحيحة، أو الحساب معطل", "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error signing in");
            MessageBox.Show("خطأ في تسجيل الدخول: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
