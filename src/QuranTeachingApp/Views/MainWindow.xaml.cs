using System.Windows;
using System.Windows.Controls;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Pages;
using Serilog;

namespace QuranTeachingApp.Views;

/// <summary>
/// Holds the pages in a frame, with a menu of the pages that the signed-in user may open.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Loaded += MainWindow_Loaded;
    }

    /// <summary>
    /// Shows each menu button whose page AuthService allows; the Users page is for administrators
    /// only. Then opens the page of the first button shown, and none when no button is shown.
    /// </summary>
    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var auth = AuthService.Instance;
            foreach (var button in MenuPanel.Children.OfType<Button>())
            {
                var pageName = (string)button.Tag;
                var allowed = pageName == "UsersPage"
                    ? auth.CurrentUser?.IsAdmin == true
                    : await auth.CanAccessPageAsync(pageName);
                button.Visibility = allowed ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error loading the menu permissions");
        }

        var first = MenuPanel.Children.OfType<Button>().FirstOrDefault(b => b.Visibility == Visibility.Visible);
        if (first is { Tag: string firstPage })
        {
            MainFrame.Navigate(CreatePage(firstPage));
        }
    }

    private void MenuButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string pageName })
        {
            MainFrame.Navigate(CreatePage(pageName));
        }
    }

    private static Page CreatePage(string pageName) => pageName switch
    {
        "StudentsPage" => new StudentsPage(),
        "TeachersPage" => new TeachersPage(),
        "ClassesPage" => new ClassesPage(),
        "LessonsPage" => new LessonsPage(),
        "AttendancePage" => new AttendancePage(),
        "MemorizationPage" => new MemorizationPage(),
        "AssessmentsPage" => new AssessmentsPage(),
        "PaymentsPage" => new PaymentsPage(),
        "FinancePage" => new FinancePage(),
        "ReportsPage" => new ReportsPage(),
        "SettingsPage" => new SettingsPage(),
        "UsersPage" => new UsersPage(),
        _ => new DashboardPage()
    };
}
