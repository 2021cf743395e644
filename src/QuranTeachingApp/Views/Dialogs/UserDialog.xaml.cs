/*
 * Shows a window for creating or editing an application user, along with a set of per-page
 * checkboxes that decide which pages that user may reach. The parameterless constructor prepares a
 * blank form. The id constructor chains to it, then fills the form from the database and ticks the
 * box for every page that any of the user's roles can view. On save, the user row is inserted or
 * updated. The ticked pages are then written as full view, add, edit and delete grants onto a role
 * named after the user id, and that role replaces all of the user's earlier role links. Each load
 * and each save opens its own short-lived database context.
 */
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Controls;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class UserDialog : Window
    {
        /// <summary>
        /// Null in create mode and the edited user's id in edit mode; the password check, the
        /// duplicate-name check, the save branch and LoadUserPermissions all decide on whether it
        /// has a value.
        /// </summary>
        private readonly int? _userId;
        /// <summary>
        /// Filled by LoadUserData with the user and its roles, and only when the id matched a row;
        /// otherwise it stays null and the form stays blank.
        /// </summary>
        private User? _existingUser;
        /// <summary>
        /// Maps a page key, which has to equal a Permission.PageName in the database, to its
        /// checkbox. Both loading and saving walk this map, so a page is only managed by this
        /// dialog if it has an entry here.
        /// </summary>
        private readonly Dictionary<string, CheckBox> _pageCheckboxes = new();

        public UserDialog()
        {
            InitializeComponent();
            _userId = null;
            InitializeCheckboxDictionary();
        }

        /// <summary>
        /// Chaining to the parameterless constructor first builds the controls and the checkbox
        /// map, which LoadUserPermissions needs before it can tick anything.
        /// </summary>
        public UserDialog(int userId) : this()
        {
            _userId = userId;
            TxtTitle.Text = "تعديل بيانات المستخدم";
            LblPassword.Text = "كلمة المرور (اتركها فارغة للإبقاء على الحالية)";
            // The load is started without being awaited, so the constructor returns at its first
            // database call and the fields are filled in afterwards.
            LoadUserData();
        }

        /// <summary>
        /// Holds twelve page keys; a new page needs both an entry here and a matching Permission
        /// row before its box can be loaded or saved.
        /// </summary>
        private void InitializeCheckboxDictionary()
        {
            _pageCheckboxes["DashboardPage"] = ChkDashboard;
            _pageCheckboxes["StudentsPage"] = ChkStudents;
            _pageCheckboxes["TeachersPage"] = ChkTeachers;
            _pageCheckboxes["ClassesPage"] = ChkClasses;
            _pageCheckboxes["LessonsPage"] = ChkLessons;
            _pageCheckboxes["AttendancePage"] = ChkAttendance;
            _pageCheckboxes["MemorizationPage"] = ChkMemorization;
            _pageCheckboxes["AssessmentsPage"] = ChkAssessments;
            _pageCheckboxes["PaymentsPage"] = ChkPayments;
            _pageCheckboxes["FinancePage"] = ChkFinance;
            _pageCheckboxes["ReportsPage"] = ChkReports;
            _pageCheckboxes["SettingsPage"] = ChkSettings;
        }

        private async void LoadUserData()
        {
            try
            {
                using var context = new QuranDbContext();
                // FirstOrDefaultAsync gives null when no user has this id, which skips the field
                // filling below.
                _existingUser = await context.Users
                    .Include(u => u.UserRoles)
                    .ThenInclude(ur => ur.Role)
                    .ThenInclude(r => r.RolePermissions)
                    .FirstOrDefaultAsync(u => u.UserID == _userId);

                if (_existingUser != null)
                {
                    TxtUsername.Text = _existingUser.Username;
                    TxtFullName.Text = _existingUser.FullName;
                    TxtEmail.Text = _existingUser.Email;
                    TxtPhone.Text = _existingUser.Phone;
                    ChkIsAdmin.IsChecked = _existingUser.IsAdmin;
                    ChkIsActive.IsChecked = _existingUser.IsActive;

                    // تحميل الصلاحيات الحالية
                    await LoadUserPermissions();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error loading user");
                MessageBox.Show("خطأ في تحميل البيانات: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A box is ticked when any role linked to the user grants CanView on that page, so grants
        /// from several roles are merged. For example, roles granting StudentsPage and ReportsPage
        /// tick exactly those two boxes, and every other box is set to unticked.
        /// </summary>
        private async Task LoadUserPermissions()
        {
            // Create mode has no stored roles to read.
            if (!_userId.HasValue) return;

            try
            {
                using var context = new QuranDbContext();

                // الحصول على الأدوار التي للمستخدم
                var userRoleIds = await context.UserRoles
                    .Where(ur => ur.UserID == _userId.Value)
                    .Select(ur => ur.RoleID)
                    .ToListAsync();

                // الحصول على الصلاحيات من هذه الأدوار
                var permissions = await context.RolePermissions
                    .Include(rp => rp.Permission)
                    .Where(rp => userRoleIds.Contains(rp.RoleID) && rp.CanView)
                    .Select(rp => rp.Permission.PageName)
                    .ToListAsync();

                // تعيين الـ checkboxes
                foreach (var kvp in _pageCheckboxes)
                {
                    kvp.Value.IsChecked = permissions.Contains(kvp.Key);
                }
            }
            catch (Exception ex)
            {
                // The boxes stay unticked, and saving them would remove every page grant, so the
                // error is shown and saving is turned off.
                Serilog.Log.Error(ex, "Error loading user permissions");
                MessageBox.Show("خطأ في تحميل الصلاحيات: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                BtnSave.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only the boxes change here; nothing is stored until Save is pressed.
        /// </summary>
        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var checkbox in _pageCheckboxes.Values)
            {
                checkbox.IsChecked = true;
            }
        }

        private void BtnDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var checkbox in _pageCheckboxes.Values)
            {
                checkbox.IsChecked = false;
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // التحقق من البيانات
                if (string.IsNullOrWhiteSpace(TxtUsername.Text))
                {
                    MessageBox.Show("الرجاء إدخال اسم المستخدم", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrWhiteSpace(TxtFullName.Text))
                {
                    MessageBox.Show("الرجاء إدخال الاسم الكامل", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A password is required only when creating. In edit mode a blank password keeps
                // the stored hash, because the hash is replaced only when the box is not blank.
                if (!_userId.HasValue && string.IsNullOrWhiteSpace(TxtPassword.Password))
                {
                    MessageBox.Show("الرجاء إدخال كلمة المرور", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using var context = new QuranDbContext();

                // التحقق من اسم المستخدم
                var existingUsername = await context.Users
                    .FirstOrDefaultAsync(u => u.Username == TxtUsername.Text.Trim() && u.UserID != (_userId ?? 0));

                // The lookup excludes the edited user's own id, so keeping an unchanged name does
                // not count as a clash; in create mode 0 is the excluded id.
                if (existingUsername != null)
                {
                    MessageBox.Show("اسم المستخدم موجود مسبقاً", "خطأ", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                int userId;

                if (_userId.HasValue)
                {
                    // تحديث مستخدم موجود
                    var user = await context.Users.FindAsync(_userId);
                    if (user != null)
                    {
                        user.Username = TxtUsername.Text.Trim();
                        user.FullName = TxtFullName.Text.Trim();
                        user.Email = string.IsNullOrWhiteSpace(TxtEmail.Text) ? null : TxtEmail.Text.Trim();
                        user.Phone = string.IsNullOrWhiteSpace(TxtPhone.Text) ? null : TxtPhone.Text.Trim();
                        // An indeterminate checkbox reads as null, which falls back to false for
                        // admin and to true for active.
                        user.IsAdmin = ChkIsAdmin.IsChecked ?? false;
                        user.IsActive = ChkIsActive.IsChecked ?? true;

                        if (!string.IsNullOrWhiteSpace(TxtPassword.Password))
                        {
                            user.PasswordHash = AuthService.HashPassword(TxtPassword.Password);
                        }

                        userId = user.UserID;
                    }
                    else
                    {
                        MessageBox.Show("المستخدم غير موجود", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                else
                {
                    // إنشاء مستخدم جديد
                    var newUser = new User
                    {
                        Username = TxtUsername.Text.Trim(),
                        FullName = TxtFullName.Text.Trim(),
                        PasswordHash = AuthService.HashPassword(TxtPassword.Password),
                        Email = string.IsNullOrWhiteSpace(TxtEmail.Text) ? null : TxtEmail.Text.Trim(),
                        Phone = string.IsNullOrWhiteSpace(TxtPhone.Text) ? null : TxtPhone.Text.Trim(),
                        IsAdmin = ChkIsAdmin.IsChecked ?? false,
                        IsActive = ChkIsActive.IsChecked ?? true
                    };
                    context.Users.Add(newUser);
                    // Saved at once so the database assigns UserID, which the role name and the
                    // UserRole link need.
                    await context.SaveChangesAsync();
                    userId = newUser.UserID;
                }

                // حفظ الصلاحيات
                await SaveUserPermissions(context, userId);

                // Commits the role link and the grant changes queued by SaveUserPermissions. In
                // edit mode the updated user fields are written by this call, or by the earlier
                // save inside SaveUserPermissions when a new role had to be created.
                await context.SaveChangesAsync();

                MessageBox.Show("تم حفظ البيانات بنجاح", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error saving user");
                MessageBox.Show("خطأ في الحفظ: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stores the ticked pages as grants on a per-user role whose name is built from the id;
        /// user 7, for example, gets the role صلاحيات_7. The role is created on the first save and
        /// reused on every later one.
        /// </summary>
        private async Task SaveUserPermissions(QuranDbContext context, int userId)
        {
            try
            {
                // إنشاء دور خاص للمستخدم إذا لم يكن موجوداً
                var roleName = $"صلاحيات_{userId}";
                var customRole = await context.Roles
                    .FirstOrDefaultAsync(r => r.RoleName == roleName);

                if (customRole == null)
                {
                    customRole = new Role
                    {
                        RoleName = roleName,
                        Description = $"صلاحيات مخصصة للمستخدم {TxtFullName.Text}",
                        IsActive = true
                    };
                    context.Roles.Add(customRole);
                    // Saved immediately so the new role has a RoleID for the link and the grants
                    // below.
                    await context.SaveChangesAsync();
                }

                // ربط المستخدم بالدور
                var existingUserRoles = await context.UserRoles
                    .Where(ur => ur.UserID == userId)
                    .ToListAsync();
                // All of the user's existing role links are removed, so after saving the user
                // belongs only to this one role.
                context.UserRoles.RemoveRange(existingUserRoles);

                context.UserRoles.Add(new UserRole { UserID = userId, RoleID = customRole.RoleID });

                // حذف الصلاحيات القديمة للدور
                var existingPermissions = await context.RolePermissions
                    .Where(rp => rp.RoleID == customRole.RoleID)
                    .ToListAsync();
                // The role's old grants are cleared and rebuilt from the boxes, so a page whose
                // box was unticked loses access.
                context.RolePermissions.RemoveRange(existingPermissions);

                // إضافة الصلاحيات الجديدة
                foreach (var kvp in _pageCheckboxes)
                {
                    if (kvp.Value.IsChecked == true)
                    {
                        var permission = await context.Permissions
                            .FirstOrDefaultAsync(p => p.PageName == kvp.Key);

                        // A ticked page with no matching Permission row is skipped without any
                        // message.
                        if (permission != null)
                        {
                            context.RolePermissions.Add(new RolePermission
                            {
                                RoleID = customRole.RoleID,
                                PermissionID = permission.PermissionID,
                                CanView = true,
                                CanAdd = true,
                                CanEdit = true,
                                CanDelete = true
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error saving user permissions");
                // Rethrown so that BtnSave_Click shows the error and neither reports success nor
                // closes the window.
                throw;
            }
        }

        /// <summary>
        /// Closes without saving; anything already committed stays stored.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
