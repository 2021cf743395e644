using System.IO;
using System.Windows;
using QuranTeachingApp.Data;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views;
using Serilog;

namespace QuranTeachingApp;

/// <summary>
/// The start: logging, the database, then the login window. The program ends when its last
/// window closes.
/// </summary>
public partial class App : Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var dataFolder = Path.GetDirectoryName(QuranDbContext.DatabasePath)!;
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(dataFolder, "Logs", "log-.txt"), rollingInterval: RollingInterval.Day)
            .CreateLogger();

        try
        {
            // Creates the database file with its tables and page permissions when it is missing.
            using (var context = new QuranDbContext())
            {
                context.Database.EnsureCreated();
            }
            await AuthService.Instance.EnsureAdministratorAsync();

            new LoginWindow().Show();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Error starting the program");
            MessageBox.Show("خطأ في تشغيل البرنامج: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}
