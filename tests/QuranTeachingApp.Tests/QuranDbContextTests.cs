/*
 * Integration tests that run against a new database file, which the TempDatabase base constructor
 * creates before each test. Most tests seed data in one QuranDbContext, act in a second and check
 * in a third. That way the checks read what was saved, not entities still tracked in memory. The
 * helper seeds a linked teacher, student, class, enrolment, lesson and attendance, which both
 * delete tests build on.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;

namespace QuranTeachingApp.Tests;

public class QuranDbContextTests : TempDatabase
{
    [Fact]
    public async Task NewDatabaseHoldsAPermissionForEveryPageThatUserDialogGrants()
    {
        using var context = new QuranDbContext();

        var pages = await context.Permissions.Select(p => p.PageName).ToListAsync();

        // The names are sorted before comparing, so the database's return order doesn't matter. A
        // duplicate or missing page still fails the test.
        Assert.Equal(new[]
        {
            "AssessmentsPage", "AttendancePage", "ClassesPage", "DashboardPage", "FinancePage", "LessonsPage",
            "MemorizationPage", "PaymentsPage", "ReportsPage", "SettingsPage", "StudentsPage", "TeachersPage"
        }, pages.Order());
    }

    [Fact]
    public async Task DeletingAClassRemovesItsEnrolmentsLessonsAndAttendance()
    {
        var (teacherId, studentId, classId) = await AddClassWithEnrolmentLessonAndAttendance();

        // As ClassesPage deletes: find the row again in a new context and remove it.
        using (var context = new QuranDbContext())
        {
            // The class's dependents are never loaded into this context. So the three Empty checks
            // pass only if deleting the class also removes them in the database.
            context.Classes.Remove((await context.Classes.FindAsync(classId))!);
            await context.SaveChangesAsync();
        }

        using var check = new QuranDbContext();
        Assert.Empty(check.ClassStudents);
        Assert.Empty(check.Lessons);
        Assert.Empty(check.Attendances);
        // The delete cascades down from the class only, so the student and teacher it pointed at
        // must still exist.
        Assert.NotNull(await check.Students.FindAsync(studentId));
        Assert.NotNull(await check.Teachers.FindAsync(teacherId));
    }

    [Fact]
    public async Task DeletingADetachedTeacherRemovesTheRowsThatDependOnIt()
    {
        var (teacherId, studentId, _) = await AddClassWithEnrolmentLessonAndAttendance();
        using (var context = new QuranDbContext())
        {
            // These two rows depend on the teacher, so the checks below can show they go when the
            // teacher does.
            context.TeacherSalaries.Add(new TeacherSalary { TeacherID = teacherId, Month = 1, Year = 2026, Amount = 30000m, PaymentDate = DateTime.Today });
            context.Assessments.Add(new Assessment { TeacherID = teacherId, StudentID = studentId, AssessmentDate = DateTime.Today });
            await context.SaveChangesAsync();
        }

        // As TeachersPage deletes: the grid's untracked teacher is handed to Remove.
        using (var context = new QuranDbContext())
        {
            // A new object carrying only the key is enough for Remove. It is attached as deleted
            // and saved as a delete by key.
            context.Teachers.Remove(new Teacher { TeacherID = teacherId });
            await context.SaveChangesAsync();
        }

        using var check = new QuranDbContext();
        // The class, and through it its attendance, depend on the teacher, so both are expected to
        // go.
        Assert.Empty(check.Classes);
        Assert.Empty(check.Attendances);
        Assert.Empty(check.TeacherSalaries);
        Assert.Empty(check.Assessments);
        Assert.NotNull(await check.Students.FindAsync(studentId));
    }

    [Fact]
    public async Task AUserRoleCanBeRemovedAndAddedAgainBeforeOneSave()
    {
        int userId, roleId;
        using (var context = new QuranDbContext())
        {
            var user = new User { Username = "teacher1", FullName = "معلم", PasswordHash = "x" };
            var role = new Role { RoleName = "صلاحيات_1" };
            context.AddRange(user, role);
            // This save gives the user and role their IDs, which the link row below needs as
            // foreign keys.
            await context.SaveChangesAsync();
            context.UserRoles.Add(new UserRole { UserID = user.UserID, RoleID = role.RoleID });
            await context.SaveChangesAsync();
            (userId, roleId) = (user.UserID, role.RoleID);
        }

        // As UserDialog saves permissions: drop the user's links, then add the same pair back.
        using (var context = new QuranDbContext())
        {
            // The same user and role pair is deleted and added again before one save. Single below
            // requires exactly one surviving link: neither a key clash nor a lost row.
            context.UserRoles.RemoveRange(await context.UserRoles.Where(ur => ur.UserID == userId).ToListAsync());
            context.UserRoles.Add(new UserRole { UserID = userId, RoleID = roleId });
            await context.SaveChangesAsync();
        }

        using var check = new QuranDbContext();
        Assert.Single(check.UserRoles, ur => ur.UserID == userId && ur.RoleID == roleId);
    }

    private static async Task<(int TeacherId, int StudentId, int ClassId)> AddClassWithEnrolmentLessonAndAttendance()
    {
        using var context = new QuranDbContext();
        var teacher = new Teacher { FirstName = "Ahmed", LastName = "Ali" };
        var student = new Student { FirstName = "Omar", LastName = "Said" };
        var @class = new Class { ClassName = "حلقة الفجر", Teacher = teacher, MaxStudents = 20 };
        // The teacher, student and class are reached through navigation properties and are added
        // with these rows. The one save fills every generated key that the return statement reads.
        context.AddRange(
            new ClassStudent { Class = @class, Student = student },
            new Lesson { Class = @class, Teacher = teacher, LessonDate = DateTime.Today },
            new Attendance { Class = @class, Student = student, AttendanceDate = DateTime.Today, Status = "حاضر" });
        await context.SaveChangesAsync();
        return (teacher.TeacherID, student.StudentID, @class.ClassID);
    }
}
