using QuranTeachingApp.Data;

// Every test points QuranDbContext.DatabasePath, a static, at its own file, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuranTeachingApp.Tests;

/// <summary>
/// Gives each test a new database in a temporary file, created as the program creates it, and
/// never touches the user's database.
/// </summary>
public abstract class TempDatabase : IDisposable
{
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "quran-tests-" + Guid.NewGuid().ToString("N"));

    protected TempDatabase()
    {
        QuranDbContext.DatabasePath = Path.Combine(_directory, "quran_teaching.db");
        using var context = new QuranDbContext();
        context.Database.EnsureCreated();
    }

    public void Dispose()
    {
        Directory.Delete(_directory, true);
    }
}
