/*
 * Builds and shows six kinds of summary report from the database for a chosen date range, and lets
 * the user export the last one as CSV or open it in a print preview. The generate handler picks a
 * builder from the selected combo item's Tag, opens a short-lived QuranDbContext and passes it,
 * with the range, to that builder. Each builder loads its records, refills the shared table field
 * with a header row plus one row per record, records the report kind, and returns readable text
 * that is placed into ReportContent. Export reads that shared table and printing reads the text
 * back from the shown TextBlock, so a report must be generated before either works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using QuranTeachingApp.Services;
using QuranTeachingApp.Views.Dialogs;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace QuranTeachingApp.Views.Pages
{
    public partial class ReportsPage : Page
    {
        /// <summary>
        /// Key naming the last generated report, set by each builder and looked up by the export
        /// handler to choose a file name; it stays empty until a report is generated.
        /// </summary>
        private string _currentReportType = "";
        /// <summary>
        /// Tabular copy of the last report for export: element 0 is the header row and every later
        /// element is one record, with cells in the same order as the headers.
        /// </summary>
        private List<string[]> _currentReportData;

        /// <summary>
        /// Defaults the range to the last month up to now, and creates the table list here so the
        /// export handler's Count check works before any report exists.
        /// </summary>
        public ReportsPage()
        {
            InitializeComponent();

            DpDateFrom.SelectedDate = DateTime.Now.AddMonths(-1);
            DpDateTo.SelectedDate = DateTime.Now;
            _currentReportData = new List<string[]>();
        }

        /// <summary>
        /// Scrolls the report by the wheel delta directly, so a preview wheel event reaching the
        /// viewer moves the report at once.
        /// </summary>
        private void ReportScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer != null)
            {
                // Delta is positive when the wheel turns away from the user, so subtracting it
                // moves the content up; one notch of 120 shifts the offset by 120 units.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
                // Marking the event handled stops its routing, so the wheel does not also scroll
                // an outer element or run the default handling.
                e.Handled = true;
            }
        }

        private async void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CmbReportType.SelectedItem == null)
                {
                    MessageBox.Show("الرجاء اختيار نوع التقرير أولاً", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The Tag string, not the visible text, selects the builder; a null Tag or an
                // unmatched value hits no case, leaving reportText empty.
                var reportType = ((ComboBoxItem)CmbReportType.SelectedItem).Tag?.ToString();
                var dateFrom = DpDateFrom.SelectedDate ?? DateTime.Now.AddMonths(-1);
                // Stretches the end date to the last tick of its day: a picked day D at midnight
                // plus one day minus one tick becomes D 23:59:59.9999999, so records at any time
                // on D pass the builders' <= filters.
                var dateTo = (DpDateTo.SelectedDate ?? DateTime.Now).Date.AddDays(1).AddTicks(-1);

                // Cleared before building so DisplayReport leaves exactly one TextBlock, which the
                // print handler later reads back.
                ReportContent.Children.Clear();

                // The context lives only for this one report, and all builders materialise their
                // lists inside this block.
                using (var context = new QuranDbContext())
                {
                    string reportText = "";
                    switch (reportType)
                    {
                        case "Student":
                            reportText = await GenerateStudentReport(context, dateFrom, dateTo);
                            break;
                        case "Class":
                            reportText = await GenerateClassReport(context, dateFrom, dateTo);
                            break;
                        case "Teacher":
                            reportText = await GenerateTeacherReport(context, dateFrom, dateTo);
                            break;
                        case "Attendance":
                            reportText = await GenerateAttendanceReport(context, dateFrom, dateTo);
                            break;
                        case "Memorization":
                            reportText = await GenerateMemorizationReport(context, dateFrom, dateTo);
                            break;
                        case "Assessments":
                            reportText = await GenerateAssessmentsReport(context, dateFrom, dateTo);
                            break;
                    }

                    // Runs even when no case matched, so an empty TextBlock is shown in that case.
                    DisplayReport(reportText);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error generating report");
                MessageBox.Show($"خطأ في إنشاء التقرير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Wraps the report text in a single wrapping TextBlock with a 20-unit margin and appends
        /// it to ReportContent.
        /// </summary>
        private void DisplayReport(string reportText)
        {
            var textBlock = new TextBlock
            {
                Text = reportText,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 14,
                Margin = new Thickness(20)
            };

            ReportContent.Children.Add(textBlock);
        }

        /// <summary>
        /// Lists every student ordered by first name, with gender translated through
        /// TranslateGenderToArabic for the table and active and inactive totals in the text.
        /// </summary>
        private async Task<string> GenerateStudentReport(QuranDbContext context, DateTime dateFrom, DateTime dateTo)
        {
            var students = await context.Students
                .OrderBy(s => s.FirstName)
                .ToListAsync();

            _currentReportData.Clear();
            _currentReportType = "Students";
            // Header row; the cell order here must match the order of each row added below.
            _currentReportData.Add(new[] { "ID", "الاسم", "الاسم العربي", "الجنس", "المستوى", "الحالة" });

            foreach (var student in students)
            {
                _currentReportData.Add(new[]
                {
                    student.StudentID.ToString(),
                    student.FullName ?? "",
                    student.FullNameArabic ?? "",
                    TranslateGenderToArabic(student.Gender ?? ""),
                    student.CurrentLevel ?? "",
                    student.IsActive ? "نشط" : "غير نشط"
                });
            }

            var report = $"📊 تقرير الطلاب\n";
            report += $"تاريخ الإنشاء: {DateTime.Now:yyyy-MM-dd HH:mm}\n\n";
            report += $"إجمالي عدد الطلاب: {students.Count}\n";
            report += $"الطلاب النشطون: {students.Count(s => s.IsActive)}\n";
            report += $"الطلاب غير النشطين: {students.Count(s => !s.IsActive)}\n\n";
            report += "قائمة الطلاب:\n";
            report += "═══════════════════════════════════════\n";

            foreach (var student in students)
            {
                report += $"• {student.FullName} ({student.FullNameArabic}) - {(student.IsActive ? "نشط" : "غير نشط")}\n";
            }

            return report;
        }

        /// <summary>
        /// Selects classes whose StartDate falls within the range, ordered by ClassName, and shows
        /// enrolment against capacity.
        /// </summary>
        private async Task<string> GenerateClassReport(QuranDbContext context, DateTime dateFrom, DateTime dateTo)
        {
            // The two Include calls load Teacher and ClassStudents in the same query, so the
            // teacher name and enrolment count are filled for the rows built below.
            var query = context.Classes
                .Include(c => c.Teacher)
                .Include(c => c.ClassStudents)
                .Where(c => c.StartDate >= dateFrom && c.StartDate <= dateTo)
                .OrderBy(c => c.ClassName);

            var classes = await query.ToListAsync();

            _currentReportData.Clear();
            _currentReportType = "Classes";
            _currentReportData.Add(new[] { "اسم الفصل", "المعلم", "عدد الطلاب", "الحالة" });

            foreach (var classItem in classes)
            {
                _currentReportData.Add(new[]
                {
                    classItem.ClassNameArabic ?? classItem.ClassName,
                    classItem.Teacher?.FullName ?? "غير محدد",
                    $"{classItem.ClassStudents.Count}/{classItem.MaxStudents}",
                    classItem.IsActive ? "نشط" : "غير نشط"
                });
            }

            var report = $"📚 تقرير الفصول\n";
            report += $"الفترة: {dateFrom:yyyy-MM-dd} إلى {dateTo:yyyy-MM-dd}\n\n";
            report += $"إجمالي عدد الفصول: {classes.Count}\n";
            report += $"الفصول النشطة: {classes.Count(c => c.IsActive)}\n\n";
            report += "تفاصيل الفصول:\n";
            report += "═══════════════════════════════════════\n";

            foreach (var classItem in classes)
            {
                report += $"• {classItem.ClassNameArabic ?? classItem.ClassName}\n";
                report += $"  المعلم: {classItem.Teacher?.FullName ?? "غير محدد"}\n";
                report += $"  عدد الطلاب: {classItem.ClassStudents.Count}/{classItem.MaxStudents}\n";
                report += $"  الحالة: {(classItem.IsActive ? "نشط" : "غير نشط")}\n\n";
            }

            return report;
        }

        /// <summary>
        /// Selects teachers whose CreatedDate is within the range, ordered by first name, with the
        /// number of classes each has from the included Classes collection.
        /// </summary>
        private async Task<string> GenerateTeacherReport(QuranDbContext context, DateTime dateFrom, DateTime dateTo)
        {
            var query = context.Teachers
                .Include(t => t.Classes)
                .Where(t => t.CreatedDate >= dateFrom && t.CreatedDate <= dateTo)
                .OrderBy(t => t.FirstName);

            var teachers = await query.ToListAsync();

            _currentReportData.Clear();
            _currentReportType = "Teachers";
            _currentReportData.Add(new[] { "الاسم", "التخصص", "عدد الفصول", "الحالة" });

            foreach (var teacher in teachers)
            {
                _currentReportData.Add(new[]
                {
                    teacher.FullName,
                    teacher.Specialization ?? "",
                    teacher.Classes.Count.ToString(),
                    teacher.IsActive ? "نشط" : "غير نشط"
                });
            }

            var report = $"👨‍🏫 تقرير المعلمين\n";
            report += $"الفترة: {dateFrom:yyyy-MM-dd} إلى {dateTo:yyyy-MM-dd}\n\n";
            report += $"إجمالي عدد المعلمين: {teachers.Count}\n";
            report += $"المعلمون النشطون: {teachers.Count(t => t.IsActive)}\n\n";
            report += "قائمة المعلمين:\n";
            report += "═══════════════════════════════════════\n";

            foreach (var teacher in teachers)
            {
                report += $"• {teacher.FullName}\n";
                report += $"  التخصص: {teacher.Specialization}\n";
                report += $"  عدد الفصول: {teacher.Classes.Count}\n";
                report += $"  الحالة: {(teacher.IsActive ? "نشط" : "غير نشط")}\n\n";
            }

            return report;
        }

        /// <summary>
        /// Loads attendance records dated within the range, with their student and class, and
        /// counts each status by exact match against four fixed Arabic status strings.
        /// </summary>
        private async Task<string> GenerateAttendanceReport(QuranDbContext context, DateTime dateFrom, DateTime dateTo)
        {
            var query = context.Attendances
                .Include(a => a.Student)
                .Include(a => a.Class)
                .Where(a => a.AttendanceDate >= dateFrom && a.AttendanceDate <= dateTo);

            var attendances = await query.ToListAsync();

            _currentReportData.Clear();
            _currentReportType = "Attendance";
            _currentReportData.Add(new[] { "التاريخ", "الطالب", "الفصل", "الحالة" });

            foreach (var attendance in attendances)
            {
                _currentReportData.Add(new[]
                {
                    attendance.AttendanceDate.ToString("yyyy-MM-dd"),
                    attendance.Student?.FullName ?? "",
                    attendance.Class?.ClassNameArabic ?? "",
                    attendance.Status ?? ""
                });
            }

            var report = $"📊 تقرير الحضور\n";
            report += $"الفترة: {dateFrom:yyyy-MM-dd} إلى {dateTo:yyyy-MM-dd}\n\n";
            report += $"إجمالي سجلات الحضور: {attendances.Count}\n";
            report += $"حاضر: {attendances.Count(a => a.Status == "حاضر")}\n";
            report += $"غائب: {attendances.Count(a => a.Status == "غائب")}\n";
            report += $"غائب بعذر: {attendances.Count(a => a.Status == "غائب بعذر")}\n";
            report += $"متأخر: {attendances.Count(a => a.Status == "متأخر")}\n";

            // The guard skips the rate when there are no records, so the division below never has
            // a zero count.
            if (attendances.Any())
            {
                var present = attendances.Count(a => a.Status == "حاضر");
                // Only exact "present" matches count toward the rate, so late and excused records
                // lower it: 18 present out of 24 records gives 18 * 100.0 / 24 = 75.0%.
                var percentage = (present * 100.0 / attendances.Count);
                report += $"\nنسبة الحضور: {percentage:F1}%\n";
            }

            return report;
        }

        /// <summary>
        /// Loads memorization progress entries whose StartDate is within the range, with their
        /// students, and summarises how many are done and the mean completion.
        /// </summary>
        private async Task<string> GenerateMemorizationReport(QuranDbContext context, DateTime dateFrom, DateTime dateTo)
        {
            var query = context.MemorizationProgresses
                .Include(m => m.Student)
                .Where(m => m.StartDate >= dateFrom && m.StartDate <= dateTo);

            var memorizations = await query.ToListAsync();

            _currentReportData.Clear();
            _currentReportType = "Memorization";
            _currentReportData.Add(new[] { "الطالب", "السورة", "الآيات", "نسبة الحفظ", "الحالة" });

            foreach (var memorization in memorizations)
            {
                _currentReportData.Add(new[]
                {
                    memorization.Student?.FullName ?? "",
                    memorization.SurahNameArabic ?? memorization.SurahName,
                    memorization.AyahsMemorized ?? "",
                    $"{memorization.CompletionPercentage}%",
                    memorization.Status
                });
            }

            var report = $"📖 تقرير الحفظ\n";
            report += $"الفترة: {dateFrom:yyyy-MM-dd} إلى {dateTo:yyyy-MM-dd}\n\n";
            report += $"إجمالي السجلات: {memorizations.Count}\n";
            // Status is compared with the English values "Completed" and "InProgress", and any
            // other value falls in neither count.
            report += $"السور المكتملة: {memorizations.Count(m => m.Status == "Completed")}\n";
            report += $"قيد الحفظ: {memorizations.Count(m => m.Status == "InProgress")}\n";

            // Average throws on an empty sequence, so the mean line is written only when at least
            // one record was loaded.
            if (memorizations.Any())
            {
                var avgCompletion = memorizations.Average(m => (double)m.CompletionPercentage);
                report += $"متوسط نسبة الإتمام: {avgCompletion:F1}%\n";
            }

            return report;
        }

        /// <summary>
        /// Loads assessments dated within the range, with student and teacher, and averages each
        /// score while leaving out missing values.
        /// </summary>
        private async Task<string> GenerateAssessmentsReport(QuranDbContext context, DateTime dateFrom, DateTime dateTo)
        {
            var query = context.Assessments
                .Include(a => a.Student)
                .Include(a => a.Teacher)
                .Where(a => a.AssessmentDate >= dateFrom && a.AssessmentDate <= dateTo);

            var assessments = await query.ToListAsync();

            _currentReportData.Clear();
            _currentReportType = "Assessments";
            _currentReportData.Add(new[] { "التاريخ", "الطالب", "المعلم", "تجويد", "طلاقة", "حفظ", "المجموع" });

            foreach (var assessment in assessments)
            {
                _currentReportData.Add(new[]
                {
                    assessment.AssessmentDate.ToString("yyyy-MM-dd"),
                    assessment.Student?.FullName ?? "",
                    assessment.Teacher?.FullName ?? "",
                    assessment.TajweedScore?.ToString() ?? "",
                    assessment.FluencyScore?.ToString() ?? "",
                    assessment.MemorizationScore?.ToString() ?? "",
                    assessment.OverallScore?.ToString() ?? ""
                });
            }

            var report = $"⭐ تقرير التقييمات\n";
            report += $"الفترة: {dateFrom:yyyy-MM-dd} إلى {dateTo:yyyy-MM-dd}\n\n";
            report += $"إجمالي التقييمات: {assessments.Count}\n";

            if (assessments.Any())
            {
                // Overall mean uses only assessments that have an overall score, and the line is
                // omitted when none have one.
                var scoredAssessments = assessments.Where(a => a.OverallScore.HasValue).ToList();
                if (scoredAssessments.Any())
                {
                    var avgOverall = scoredAssessments.Average(a => (double)a.OverallScore!.Value);
                    report += $"متوسط الدرجات الإجمالية: {avgOverall:F1}\n";
                }

                // Each part mean ignores missing scores, so Tajweed scores 8, none and 6 average
                // to 7.0; DefaultIfEmpty(0) makes the mean 0.0 when no assessment has that score,
                // rather than the line being dropped.
                var avgTajweed = assessments.Where(a => a.TajweedScore.HasValue)
                    .Select(a => (double)a.TajweedScore!.Value).DefaultIfEmpty(0).Average();
                var avgFluency = assessments.Where(a => a.FluencyScore.HasValue)
                    .Select(a => (double)a.FluencyScore!.Value).DefaultIfEmpty(0).Average();
                var avgMemorization = assessments.Where(a => a.MemorizationScore.HasValue)
                    .Select(a => (double)a.MemorizationScore!.Value).DefaultIfEmpty(0).Average();

                report += $"متوسط التجويد: {avgTajweed:F1}\n";
                report += $"متوسط الطلاقة: {avgFluency:F1}\n";
                report += $"متوسط الحفظ: {avgMemorization:F1}\n";
            }

            return report;
        }

        /// <summary>
        /// Exports the table kept by the last generated report, passing its header row and data
        /// rows to CsvExportHelper with a file name chosen from the report kind.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both checks are needed: content on screen shows a report was generated, and the
                // table must hold at least its header row.
                if (ReportContent.Children.Count == 0 || _currentReportData.Count == 0)
                {
                    MessageBox.Show("الرجاء إنشاء تقرير أولاً", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var reportNames = new Dictionary<string, string>
                {
                    { "Students", "تقرير_الطلاب" },
                    { "Classes", "تقرير_الفصول" },
                    { "Teachers", "تقرير_المعلمين" },
                    { "Attendance", "تقرير_الحضور" },
                    { "Memorization", "تقرير_الحفظ" },
                    { "Assessments", "تقرير_التقييمات" }
                };

                // Unknown kinds, including the empty initial value, fall back to a generic report
                // name.
                var reportName = reportNames.ContainsKey(_currentReportType) ? reportNames[_currentReportType] : "تقرير";

                var headers = _currentReportData.FirstOrDefault();
                // Every element after the first is a data row; a report with no records exports
                // only its headers.
                var rows = _currentReportData.Skip(1).ToList();

                if (headers != null)
                {
                    CsvExportHelper.ExportToCsv(headers, rows, reportName);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error exporting report");
                MessageBox.Show($"خطأ في التصدير: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Maps "male" and "female" in any letter case to their Arabic words; null or empty input
        /// gives an empty string, and any other value is returned unchanged.
        /// </summary>
        private string TranslateGenderToArabic(string gender)
        {
            if (string.IsNullOrEmpty(gender))
                return "";

            return gender.ToLower() switch
            {
                "male" => "ذكر",
                "female" => "أنثى",
                _ => gender
            };
        }

        /// <summary>
        /// Collects the text of every TextBlock in ReportContent, one per line, and shows it in a
        /// modal PrintPreviewDialog.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ReportContent.Children.Count == 0)
                {
                    MessageBox.Show("الرجاء إنشاء تقرير أولاً", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var reportText = "";
                foreach (var child in ReportContent.Children)
                {
                    if (child is TextBlock textBlock)
                    {
                        reportText += textBlock.Text + "\n";
                    }
                }

                var printDialog = new PrintPreviewDialog(reportText);
                // Setting the owner keeps the preview above the page's window while it is open.
                printDialog.Owner = Window.GetWindow(this);
                printDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error opening print preview");
                MessageBox.Show($"خطأ في معاينة الطباعة: {ex.Message}", "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
