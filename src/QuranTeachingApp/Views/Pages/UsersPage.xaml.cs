/*
 * Shows every user account in a grid and lets the operator add, edit, delete or re-password one.
 * Rows come from a query against a fresh QuranDbContext, projected into UserViewModel and sorted
 * by username. Add, edit and password changes are handed to dialogs; add and edit reload the grid
 * only when the dialog returns true. Delete refuses the signed-in account, asks for confirmation,
 * removes the row in its own context and reloads. The only state the handlers share is the grid's
 * ItemsSource and its current selection.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;
using Serilog;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace QuranTeachingApp.Views.Pages
{
    public partial class UsersPage : Page
    {
        public UsersPage()
        {
            InitializeComponent();
            // The fetch runs on Loaded rather than in the constructor, so the list is also re-read
            // whenever WPF raises Loaded again, such as when the page is shown again.
            Loaded += UsersPage_Loaded;
        }

        private async void UsersPage_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadUsers();
        }

        /// <summary>
        /// The projection into UserViewModel means only the listed columns are read and the rows
        /// are not tracked entities. Replacing ItemsSource outright clears the grid's selection
        /// after each reload. Errors are logged and shown but not rethrown, so callers carry on.
        /// </summary>
        private async Task LoadUsers()
        {
            try
            {
                // Each call gets its own context, which is disposed when the method ends, so no
                // entity outlives the load.
                using var context = new QuranDbContext();
                var users = await context.Users
                    .OrderBy(u => u.Username)
                    .Select(u => new UserViewModel
                    {
                        UserID = u.UserID,
                        Username = u.Username,
                        FullName = u.FullName,
                        Email = u.Email,
                        Phone = u.Phone,
                        IsActive = u.IsActive,
                        IsAdmin = u.IsAdmin,
                        LastLogin = u.LastLogin
                    })
                    .ToListAsync();

                UsersDataGrid.ItemsSource = users;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading users");
                MessageBox.Show($"خطأ في تحميل البيانات: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnAddUser_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new UserDialog();
            if (dialog.ShowDialog() == true)
            {
                LoadUsers();
            }
        }

        private void BtnEditUser_Click(object sender, RoutedEventArgs e)
        {
            // A null selection or an item that is not a UserViewModel both fall through to the
            // warning.
            if (UsersDataGrid.SelectedItem is UserViewModel user)
            {
                var dialog = new UserDialog(user.UserID);
                if (dialog.ShowDialog() == true)
                {
                    LoadUsers();
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار مستخدم من الجدول", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            if (UsersDataGrid.SelectedItem is UserViewModel user)
            {
                // CurrentUser may be null, and comparing an int with a null int? is false, so with
                // nobody signed in the check passes and deletion is allowed.
                if (user.UserID == AuthService.Instance.CurrentUser?.UserID)
                {
                    MessageBox.Show("لا يمكنك حذف حسابك الحالي", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var result = MessageBox.Show($"هل أنت متأكد من حذف المستخدم '{user.FullName}'?", "تأكيد الحذف", 
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        using var context = new QuranDbContext();
                        // The row is fetched again by key because the grid holds only a
                        // projection. If another session already deleted it, dbUser is null and
                        // the handler ends silently.
                        var dbUser = await context.Users.FindAsync(user.UserID);
                        if (dbUser != null)
                        {
                            context.Users.Remove(dbUser);
                            await context.SaveChangesAsync();
                            MessageBox.Show("تم حذف المستخدم بنجاح", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                            // The grid is reloaded only after a successful save, so a failed
                            // delete leaves the old list showing.
                            await LoadUsers();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error deleting user");
                        MessageBox.Show($"خطأ في الحذف: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار مستخدم من الجدول", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadUsers();
        }

        private async void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            if (UsersDataGrid.SelectedItem is UserViewModel user)
            {
                var dialog = new ChangePasswordDialog(user.UserID, user.FullName);
                if (dialog.ShowDialog() == true)
                {
                    MessageBox.Show("تم تغيير كلمة المرور بنجاح", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("الرجاء اختيار مستخدم من الجدول", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }

    /// <summary>
    /// A flat, untracked copy of a user row that serves as a grid item; it is not written back to
    /// the database.
    /// </summary>
    public class UserViewModel
    {
        public int UserID { get; set; }
        public string Username { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? Phone { get; set; }
        public bool IsActive { get; set; }
        public bool IsAdmin { get; set; }
        public DateTime? LastLogin { get; set; }
        /// <summary>
        /// Both text properties are computed from the booleans on each read, so they always match
        /// IsActive and IsAdmin.
        /// </summary>
        public string StatusText => IsActive ? "نشط" : "معطل";
        public string IsAdminText => IsAdmin ? "نعم" : "لا";
    }
}
