using System.IO;
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Models;

namespace QuranTeachingApp.Data;

public class QuranDbContext : DbContext
{
    /// <summary>
    /// The page names that UserDialog can grant; each gets one Permission row.
    /// </summary>
    public static readonly string[] PageNames =
    {
        "DashboardPage", "StudentsPage", "TeachersPage", "ClassesPage", "LessonsPage", "AttendancePage",
        "MemorizationPage", "AssessmentsPage", "PaymentsPage", "FinancePage", "ReportsPage", "SettingsPage"
    };

    /// <summary>
    /// The database file: the same file that SettingsPage backs up and restores. Tests point it
    /// at a temporary file.
    /// </summary>
    public static string DatabasePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuranTeachingApp", "quran_teaching.db");

    public DbSet<Student> Students => Set<Student>();
    public DbSet<Teacher> Teachers => Set<Teacher>();
    public DbSet<Class> Classes => Set<Class>();
    public DbSet<ClassStudent> ClassStudents => Set<ClassStudent>();
    public DbSet<Lesson> Lessons => Set<Lesson>();
    public DbSet<Attendance> Attendances => Set<Attendance>();
    public DbSet<MemorizationProgress> MemorizationProgresses => Set<MemorizationProgress>();
    public DbSet<Assessment> Assessments => Set<Assessment>();
    public DbSet<Payment> Payments => Set<Payment>();
    public DbSet<Donation> Donations => Set<Donation>();
    public DbSet<Expense> Expenses => Set<Expense>();
    public DbSet<ZakatCollection> ZakatCollections => Set<ZakatCollection>();
    public DbSet<TeacherSalary> TeacherSalaries => Set<TeacherSalary>();
    public DbSet<Setting> Settings => Set<Setting>();
    public DbSet<User> Users => Set<User>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<UserRole> UserRoles => Set<UserRole>();
    public DbSet<Permission> Permissions => Set<Permission>();
    public DbSet<RolePermission> RolePermissions => Set<RolePermission>();

    /// <summary>
    /// Pooling is off so that no connection keeps the file open once CloseConnection has run,
    /// which lets a restore overwrite it.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath)!);
        optionsBuilder.UseSqlite($"Data Source={DatabasePath};Pooling=False");
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Permission>().HasData(
            PageNames.Select((name, i) => new Permission { PermissionID = i + 1, PageName = name }));
    }
}
