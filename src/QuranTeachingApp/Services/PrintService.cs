/*
 * Builds printable WPF FixedDocument pages for the school's records: rosters, ID-style cards,
 * receipts and financial reports, each headed with the school's contact details. Each public
 * Create...Document method opens its own QuranDbContext and reads the whole Settings table. It
 * turns those rows into a SchoolInfo through GetSetting, then passes that and the caller's already
 * loaded entities to a private page builder that returns one PageContent. The page builders lay
 * out a fixed 794 by 1123 page: a 40-unit inset, a right-to-left main stack, a left-to-right
 * header grid with an optional logo, a title, and then either a table or a label/value list.
 * CreateGenericListPage and CreateReceiptPage take pre-formatted strings, so most report methods
 * only pick headings and format rows. Nothing is cached between calls, and the database is only
 * read.
 */
using Microsoft.EntityFrameworkCore;
using QuranTeachingApp.Data;
using QuranTeachingApp.Models;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;

namespace QuranTeachingApp.Services
{
    /// <summary>
    /// Stateless set of static builders. Every call re-reads the settings and creates a fresh
    /// visual tree, so two documents never share controls and each returned document owns its own
    /// elements.
    /// </summary>
    public class PrintService
    {
        /// <summary>
        /// Carries the header values for one print job. Every property starts as an empty string
        /// and GetSetting returns empty instead of null, so the page builders can test with
        /// string.IsNullOrEmpty and concatenate without null checks.
        /// </summary>
        private class SchoolInfo
        {
            public string Name { get; set; } = "";
            public string Address { get; set; } = "";
            public string Phone { get; set; } = "";
            public string Mobile { get; set; } = "";
            public string Email { get; set; } = "";
            /// <summary>
            /// A file-system path. It is drawn only when File.Exists finds it and new Uri accepts
            /// it as an absolute path; otherwise the header has no logo.
            /// </summary>
            public string LogoPath { get; set; } = "";
            /// <summary>
            /// Printed only together with ShowAccreditation; the receipt builders never print it.
            /// </summary>
            public string AccreditationNumber { get; set; } = "";
            /// <summary>
            /// True only when the stored setting text is exactly "True". It gates the accreditation
            /// line together with a non-empty AccreditationNumber.
            /// </summary>
            public bool ShowAccreditation { get; set; }
        }

        /// <summary>
        /// Returns a one-page roster. The page builder keeps just the first twenty students in the
        /// order given, so callers must sort or filter before calling.
        /// </summary>
        public static async Task<FixedDocument> CreateStudentListDocument(List<Student> students)
        {
            // A FixedDocument holds pages that are already laid out and never reflow, so every
            // position and size set below is final on paper.
            var document = new FixedDocument();
            // Sizes are WPF device-independent units of 1/96 inch, so 794 by 1123 is about 8.27 by
            // 11.70 inches. It matches the FixedPage Width and Height set in each page builder, so
            // a change here needs the same change there.
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            // The context lives only for this call and is disposed when the method returns. It
            // reads only settings; the students arrive already loaded.
            using var context = new QuranDbContext();
            // Loads every setting row in one query and filters in memory, so the eight lookups
            // below cost no further round trips.
            var settingsList = await context.Settings.ToListAsync();
            // A missing key yields an empty string. ShowAccreditation compares case-sensitively,
            // so a stored "true" or "1" hides the line, while the "True" produced by
            // bool.ToString() shows it.
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // WPF controls are tied to the thread that creates them, and this line runs after the
            // await on whatever context resumed the method. The document is therefore usable on
            // the UI thread only when the method is awaited from there.
            var page = CreateStudentListPage(students, schoolInfo);
            // Exactly one page is added; content the layout cannot fit does not spill onto a
            // second page.
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Prints one student's card on its own page. The school header is read exactly as for the
        /// rosters.
        /// </summary>
        public static async Task<FixedDocument> CreateStudentCardDocument(Student student)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            // Opens a separate context for this card even when a caller prints many cards in a
            // row, so each card costs one Settings query.
            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            // The accreditation line appears on the card only when both the flag and the number
            // are set.
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // The student is drawn as passed in, including nullable fields such as DateOfBirth; no
            // lookup is made for them.
            var page = CreateStudentCardPage(student, schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Builds a single-page teacher card from the object given. Nothing about the teacher is
        /// reloaded, so stale fields print as they are.
        /// </summary>
        public static async Task<FixedDocument> CreateTeacherCardDocument(Teacher teacher)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // CreateTeacherCardPage draws the larger 157-unit logo header, the photo when its file
            // exists, eight detail rows and a signature-and-date footer.
            var page = CreateTeacherCardPage(teacher, schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Lays out the card top to bottom in one vertical StackPanel: header grid, title, optional
        /// photo, details list, a 50-unit spacer and the footer. Stack order is page order, so
        /// inserting a child moves everything below it down.
        /// </summary>
        private static PageContent CreateTeacherCardPage(Teacher teacher, SchoolInfo school)
        {
            // PageContent wraps the FixedPage so it can be added to FixedDocument.Pages. The
            // FixedPage becomes its Child only at the end, after all content is built.
            var pageContent = new PageContent();
            // The explicit white Background makes the page render on white instead of being
            // transparent in a viewer.
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            // 794 - 80 = 714 units of content width; with the 40-unit Margin on both sides, 40 +
            // 714 + 40 fills the page. RightToLeft makes rows, tables and alignments inside start
            // at the right edge.
            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            // ── Header ──────────────────────────────────────────────────────────
            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            // The header grid is switched back to LeftToRight so column 0, the logo, stays on the
            // physical left. The 170-unit column fits the 157 logo plus its 10-unit margin, 167,
            // with 3 units spare.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(170) });
            // The star column takes what remains, 714 - 170 = 544 units, for the school's text.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // The IsNullOrEmpty test skips the file lookup when no logo is configured. File.Exists
            // returns false, not an exception, for a path that is missing or malformed.
            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                // new Uri throws on a relative path, and the bitmap can fail while loading the
                // file. The empty catch then drops only the logo, and the header text below is
                // still added to column 1.
                try
                {
                    // 157 by 157 is the card-size logo; the 10-unit right margin keeps it clear of
                    // the text column.
                    var logo = new Image
                    {
                        Width = 157,
                        Height = 157,
                        Margin = new System.Windows.Thickness(0, 0, 10, 0)
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            // Right alignment inside the star column puts the school lines against the page's
            // right edge, in line with the right-to-left body below.
            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            // The name line is added even when SchoolName is empty, so the header keeps its height
            // and layout.
            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            // Address is optional; without it the phone line moves up directly under the name.
            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            // Phone and mobile are printed together unconditionally. With both settings empty, the
            // line still shows both labels and the separator.
            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            // The block is LeftToRight so the email address keeps its Latin character order. The
            // label sits after the address in the string, so in this direction it ends up to the
            // right of the address.
            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            // Both conditions must hold. A stored number with the flag off, or the flag on with no
            // number, prints nothing.
            if (school.ShowAccreditation && !string.IsNullOrEmpty(school.AccreditationNumber))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "رقم الإعتماد: " + school.AccreditationNumber,
                    FontSize = 15,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            // The text always goes in column 1, so it keeps its place even when the logo failed
            // and column 0 stays empty.
            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);
            // The header is the first child of the main stack, and everything added after it
            // stacks beneath.
            mainGrid.Children.Add(headerGrid);

            // ── Title ────────────────────────────────────────────────────────────
            mainGrid.Children.Add(new TextBlock
            {
                Text = "بطاقة المعلم",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 20)
            });

            // ── Photo ────────────────────────────────────────────────────────────
            if (!string.IsNullOrEmpty(teacher.PhotoPath) && File.Exists(teacher.PhotoPath))
            {
                // Same guard as the logo. On any load error the whole framed block is skipped,
                // because photoBorder is added only after the image source is set, and the details
                // move up.
                try
                {
                    // A 180 by 225 frame whose 2-unit border leaves 176 by 221 for the picture.
                    // HorizontalAlignment.Left is read in the mirrored right-to-left flow of the
                    // main stack, so the frame sits at the stack's start side.
                    var photoBorder = new Border
                    {
                        Width = 180,
                        Height = 225,
                        BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 200, 200)),
                        BorderThickness = new System.Windows.Thickness(2),
                        Margin = new System.Windows.Thickness(0, 0, 0, 15),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                    };

                    // UniformToFill scales the picture to cover the whole inner area and crops
                    // what overflows. A photo with another aspect ratio loses its edges rather
                    // than showing bars.
                    var photo = new Image
                    {
                        Stretch = Stretch.UniformToFill
                    };
                    photo.Source = new BitmapImage(new Uri(teacher.PhotoPath));
                    photoBorder.Child = photo;
                    mainGrid.Children.Add(photoBorder);
                }
                catch { }
            }

            // ── Details table ────────────────────────────────────────────────────
            var detailsPanel = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };

            // Label/value pairs in print order. HireDate uses dd/MM/yyyy, where '/' is replaced by
            // the current culture's date separator. A null property such as SpecializationArabic
            // gives an empty value while the label still prints.
            var rows = new[]
            {
                ("رقم المعلم:", teacher.TeacherID.ToString()),
                ("الاسم بالعربية:", $"{teacher.FirstNameArabic} {teacher.LastNameArabic}"),
                ("الاسم بالإنجليزية:", $"{teacher.FirstName} {teacher.LastName}"),
                ("التخصص:", teacher.SpecializationArabic),
                ("البريد الإلكتروني:", teacher.Email),
                ("الهاتف:", teacher.Phone),
                ("تاريخ التعيين:", teacher.HireDate.ToString("dd/MM/yyyy")),
                ("الحالة:", teacher.IsActive ? "نشط" : "غير نشط"),
            };

            // Each pair becomes its own horizontal row. Under RightToLeft, the first child, the
            // bold label, sits on the right and the value follows to its left.
            foreach (var (label, value) in rows)
            {
                // The 12-unit bottom margin on each row sets the spacing of the list, so eight
                // rows add 96 units beyond their text height.
                var row = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    FlowDirection = System.Windows.FlowDirection.RightToLeft,
                    Margin = new System.Windows.Thickness(0, 0, 0, 12)
                };

                // The 10-unit right margin is mirrored by the right-to-left row into the gap
                // between the label and its value.
                row.Children.Add(new TextBlock
                {
                    Text = label,
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.Bold,
                    TextAlignment = System.Windows.TextAlignment.Right,
                    Margin = new System.Windows.Thickness(0, 0, 10, 0)
                });

                // MinWidth 300 reserves room for the value even when it is short or empty. Text
                // does not wrap here, so a long value widens the row instead.
                row.Children.Add(new TextBlock
                {
                    Text = value,
                    FontSize = 18,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    MinWidth = 300
                });

                detailsPanel.Children.Add(row);
            }

            // The details panel goes in after the photo, or directly after the title when the
            // photo was skipped.
            mainGrid.Children.Add(detailsPanel);

            // ── Footer ────────────────────────────────────────────────────────────
            mainGrid.Children.Add(new Border { Height = 50 });

            // The footer follows the 50-unit spacer directly in the stack. Its height on the page
            // therefore depends on how tall the content above came out, not on the page bottom.
            var footerPanel = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new System.Windows.Thickness(0, 0, 0, 20)
            };

            // A printed blank line left for a handwritten signature.
            footerPanel.Children.Add(new TextBlock
            {
                Text = $"توقيع المدير: _________________________",
                FontSize = 14,
                Margin = new System.Windows.Thickness(0, 0, 0, 10)
            });

            // The print date comes from the local clock when the page is built. The hyphens in
            // yyyy-MM-dd are literals, unlike '/' in the dd/MM/yyyy dates elsewhere.
            footerPanel.Children.Add(new TextBlock
            {
                Text = $"تاريخ الطباعة: {DateTime.Now:yyyy-MM-dd}",
                FontSize = 12
            });

            mainGrid.Children.Add(footerPanel);

            // The stack is the FixedPage's only child and sits at its top-left; its own margin
            // supplies the 40-unit inset.
            fixedPage.Children.Add(mainGrid);
            pageContent.Child = fixedPage;
            return pageContent;
        }
        
        /// <summary>
        /// Draws the school header with a smaller 105-unit logo, a centred title and a six-column
        /// Grid table. Row 0 holds the heading cells and rows 1 to 20 hold at most twenty students;
        /// any further students are left out.
        /// </summary>
        private static PageContent CreateStudentListPage(List<Student> students, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            // The same 714-unit right-to-left content stack as the cards; the table placed in it
            // is narrower than this width.
            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            // Header
            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            // List pages use a 120-unit logo column: the 105 logo plus its 10-unit margin uses 115
            // of it, and the text column gets 714 - 120 = 594.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // An empty LogoPath setting skips the file check; the header then holds only text.
            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                // Any exception while building the logo leaves column 0 empty; the roster itself
                // still prints.
                try
                {
                    var logo = new Image
                    {
                        Width = 105,
                        Height = 105,
                        Margin = new System.Windows.Thickness(0, 0, 10, 0)
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            // As on the cards, the address line is the only one between the name and the phones,
            // and it is skipped when empty.
            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            // The accreditation rule is the same as on the cards: the flag and a non-empty number
            // are both required.
            if (school.ShowAccreditation && !string.IsNullOrEmpty(school.AccreditationNumber))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "رقم الإعتماد: " + school.AccreditationNumber,
                    FontSize = 15,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            // The header is complete here; the title and table are stacked below it.
            mainGrid.Children.Add(headerGrid);

            mainGrid.Children.Add(new TextBlock
            {
                Text = "قائمة الطلاب",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 20)
            });

            // Table
            var table = new Grid();
            // Row 0 is created here for the column headings. Each student adds one more Auto row,
            // so each row is as tall as its tallest cell.
            table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            // Fixed widths sum to 60 + 200 + 80 + 100 + 150 + 100 = 690, 24 units under the
            // content width. The table inherits right-to-left flow, so column 0 is drawn at the
            // right edge. Column i takes heading i and data entry i, so the three arrays must keep
            // the same order.
            var columns = new[] { 60, 200, 80, 100, 150, 100 };
            foreach (var col in columns)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(col) });
            }

            // Six headings, one per width above. Adding a column means adding a width, a heading
            // and a data entry together.
            var headers = new[] { "الرقم", "الاسم", "الجنس", "المستوى", "ولي الأمر", "الهاتف" };
            for (int i = 0; i < headers.Length; i++)
            {
                // Each heading is a filled Border; its 1-unit white border separates neighbouring
                // headings, and the text on top is white.
                var header = new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(76, 175, 80)),
                    BorderBrush = Brushes.White,
                    BorderThickness = new System.Windows.Thickness(1),
                    Padding = new System.Windows.Thickness(5)
                };
                var headerTextBlock = new TextBlock
                {
                    Text = headers[i],
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = Brushes.White,
                    TextAlignment = System.Windows.TextAlignment.Center
                };
                header.Child = headerTextBlock;
                // Row 0 and column i put heading i above the i-th data column.
                Grid.SetRow(header, 0);
                Grid.SetColumn(header, i);
                table.Children.Add(header);
            }

            // Data rows start at 1 because row 0 holds the headings; rowIndex also drives the
            // striping below.
            int rowIndex = 1;
            // Take(20) caps the table at twenty students in list order, with no second page. A
            // list of 35 prints only the first 20.
            foreach (var student in students.Take(20))
            {
                // One Auto row per student, so after the loop the grid has rowIndex rows, headings
                // included.
                table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
                // Values in column order. Gender maps "Male" to the first word and every other
                // value, null included, to the second. ParentNameArabic falls back to ParentName
                // only when null, not when empty.
                var data = new[] {
                    student.StudentID.ToString(),
                    student.FullNameArabic,
                    student.Gender == "Male" ? "ذكر" : "أنثى",
                    student.CurrentLevel,
                    student.ParentNameArabic ?? student.ParentName,
                    student.ParentPhone
                };

                for (int i = 0; i < data.Length; i++)
                {
                    // Stripe rule: rowIndex 2, 4, 6 and so on get the faint fill and odd rows stay
                    // white, so the first student row is white and the second shaded. Each cell
                    // gets its own brush instance.
                    var cell = new Border
                    {
                        BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 220)),
                        BorderThickness = new System.Windows.Thickness(1),
                        Padding = new System.Windows.Thickness(5, 8, 5, 8),
                        Background = rowIndex % 2 == 0 ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 250, 250)) : Brushes.White
                    };
                    // Wrap lets a long name grow the row's height instead of being cut at the
                    // column edge, and the Auto row then takes the tallest cell's height.
                    var textBlock = new TextBlock
                    {
                        Text = data[i],
                        FontSize = 13,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    };
                    cell.Child = textBlock;
                    // Row and column come from rowIndex and the position in data. The i-th value
                    // lands under the i-th heading, counted from the right.
                    Grid.SetRow(cell, rowIndex);
                    Grid.SetColumn(cell, i);
                    table.Children.Add(cell);
                }
                rowIndex++;
            }

            // The table is the last child of the roster page; there is no footer or print date on
            // lists.
            mainGrid.Children.Add(table);
            fixedPage.Children.Add(mainGrid);

            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// Lays out a student card like the teacher card: large-logo header, title, optional photo
        /// and eleven label/value rows. The footer here is a signature line only, with no print
        /// date.
        /// </summary>
        private static PageContent CreateStudentCardPage(Student student, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            // Card pages use the 170-unit logo column and 157-unit logo, larger than the 120/105
            // pair used on lists and receipts.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(170) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // Same logo guard as on the other pages: an empty setting, a missing file or a failed
            // load each leave only the text header.
            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                try
                {
                    var logo = new Image
                    {
                        Width = 157,
                        Height = 157,
                        Margin = new System.Windows.Thickness(0, 0, 10, 0)
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            if (school.ShowAccreditation && !string.IsNullOrEmpty(school.AccreditationNumber))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "رقم الإعتماد: " + school.AccreditationNumber,
                    FontSize = 15,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            // Column 1 holds the text whether or not the logo made it into column 0.
            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            mainGrid.Children.Add(headerGrid);

            // The title is followed by the photo block, which is skipped when PhotoPath is empty
            // or the file is gone.
            mainGrid.Children.Add(new TextBlock
            {
                Text = "بطاقة طالب",
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 20)
            });

            // Photo
            if (!string.IsNullOrEmpty(student.PhotoPath) && File.Exists(student.PhotoPath))
            {
                // A failure to load the photo removes the whole frame, so the details move up by
                // its 225 height plus its 15-unit margin.
                try
                {
                    var photoBorder = new Border
                    {
                        Width = 180,
                        Height = 225,
                        BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 200, 200)),
                        BorderThickness = new System.Windows.Thickness(2),
                        Margin = new System.Windows.Thickness(0, 0, 0, 15),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                    };

                    var photo = new Image
                    {
                        Stretch = System.Windows.Media.Stretch.UniformToFill
                    };
                    photo.Source = new BitmapImage(new Uri(student.PhotoPath));
                    photoBorder.Child = photo;
                    mainGrid.Children.Add(photoBorder);
                }
                catch { }
            }

            // Zero margin here; the spacing comes from each row's own 12-unit bottom margin.
            var detailsPanel = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new System.Windows.Thickness(0, 0, 0, 0)
            };

            // With no DateOfBirth, ?. yields null and ?? turns it into an empty value.
            // ParentNameArabic and AddressArabic fall back to the Latin fields only when null.
            // EnrollmentDate is not nullable and always formats.
            var rows = new[]
            {
                ("رقم الطالب:", student.StudentID.ToString()),
                ("الاسم بالعربية:", student.FullNameArabic),
                ("الاسم بالإنجليزية:", student.FullNameEnglish),
                ("تاريخ الميلاد:", student.DateOfBirth?.ToString("dd/MM/yyyy") ?? ""),
                ("الجنس:", student.Gender == "Male" ? "ذكر" : "أنثى"),
                ("المستوى الحالي:", student.CurrentLevel),
                ("ولي الأمر:", student.ParentNameArabic ?? student.ParentName),
                ("هاتف ولي الأمر:", student.ParentPhone),
                ("البريد الإلكتروني:", student.ParentEmail),
                ("العنوان:", student.AddressArabic ?? student.Address),
                ("تاريخ التسجيل:", student.EnrollmentDate.ToString("dd/MM/yyyy")),
            };

            // Same row layout as the teacher card, built here through named label and value
            // blocks.
            foreach (var (label, value) in rows)
            {
                var row = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    FlowDirection = System.Windows.FlowDirection.RightToLeft,
                    Margin = new System.Windows.Thickness(0, 0, 0, 12)
                };

                var labelBlock = new TextBlock
                {
                    Text = label,
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.Bold,
                    TextAlignment = System.Windows.TextAlignment.Right,
                    Margin = new System.Windows.Thickness(0, 0, 10, 0)
                };
                row.Children.Add(labelBlock);

                // As with the teacher card, MinWidth 300 holds space for a short or empty value;
                // long values widen the row rather than wrap.
                var valueBlock = new TextBlock
                {
                    Text = value,
                    FontSize = 18,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    MinWidth = 300
                };
                row.Children.Add(valueBlock);

                detailsPanel.Children.Add(row);
            }

            mainGrid.Children.Add(detailsPanel);

            // Footer
            mainGrid.Children.Add(new Border { Height = 50 });

            // The footer is only the signature line, so two prints of the same card come out
            // identical.
            var footerPanel = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new System.Windows.Thickness(0, 0, 0, 20)
            };

            // The signature text is larger (19.5) and bold here, against 14 on the teacher card.
            footerPanel.Children.Add(new TextBlock
            {
                Text = $"توقيع المدير: _________________________",
                FontSize = 19.5,
                FontWeight = System.Windows.FontWeights.Bold
            });

            mainGrid.Children.Add(footerPanel);

            fixedPage.Children.Add(mainGrid);
            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// One-page teacher roster. Like the student list, only the first twenty teachers passed in
        /// appear.
        /// </summary>
        public static async Task<FixedDocument> CreateTeacherListDocument(List<Teacher> teachers)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // The page builder does its own Take(20); this method passes the full list.
            var page = CreateTeacherListPage(teachers, schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Same structure as the student roster, with five fixed columns. The specialization cell
        /// prefers the Arabic text and falls back when it is null.
        /// </summary>
        private static PageContent CreateTeacherListPage(List<Teacher> teachers, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            // Header
            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            // The list-size header column is used here too: 120 units for the 105-unit logo and
            // its margin.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                try
                {
                    var logo = new Image
                    {
                        Width = 105,
                        Height = 105,
                        Margin = new System.Windows.Thickness(0, 0, 10, 0)
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            if (school.ShowAccreditation && !string.IsNullOrEmpty(school.AccreditationNumber))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "رقم الإعتماد: " + school.AccreditationNumber,
                    FontSize = 15,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            mainGrid.Children.Add(headerGrid);

            mainGrid.Children.Add(new TextBlock
            {
                Text = "قائمة المعلمين",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 20)
            });

            // The table gets one Auto heading row now and one more per teacher in the loop.
            var table = new Grid();
            table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            // Widths 60 + 200 + 150 + 100 + 120 = 630 units, leaving 84 of the 714-unit content
            // width unused.
            var columns = new[] { 60, 200, 150, 100, 120 };
            foreach (var col in columns)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(col) });
            }

            // Five headings matching the five widths and the five data entries below, in the same
            // order.
            var headers = new[] { "الرقم", "الاسم", "التخصص", "الهاتف", "تاريخ التعيين" };
            for (int i = 0; i < headers.Length; i++)
            {
                var header = new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(76, 175, 80)),
                    BorderBrush = Brushes.White,
                    BorderThickness = new System.Windows.Thickness(1),
                    Padding = new System.Windows.Thickness(5)
                };
                var headerTextBlock = new TextBlock
                {
                    Text = headers[i],
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = Brushes.White,
                    TextAlignment = System.Windows.TextAlignment.Center
                };
                header.Child = headerTextBlock;
                Grid.SetRow(header, 0);
                Grid.SetColumn(header, i);
                table.Children.Add(header);
            }

            // Data rows start under the heading row; even values of rowIndex get the shaded fill.
            int rowIndex = 1;
            // The first column shows TeacherID rather than a running count, so gaps in the IDs
            // show in print.
            foreach (var teacher in teachers.Take(20))
            {
                table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
                // FullName is printed here, whereas the card shows the Arabic and Latin first and
                // last names separately. HireDate is not nullable and always formats.
                var data = new[] {
                    teacher.TeacherID.ToString(),
                    teacher.FullName,
                    teacher.SpecializationArabic ?? teacher.Specialization,
                    teacher.Phone,
                    teacher.HireDate.ToString("dd/MM/yyyy")
                };

                for (int i = 0; i < data.Length; i++)
                {
                    // Padding of 5 on the sides and 8 above and below, plus the 1-unit border,
                    // makes a one-line cell its text height plus 18.
                    var cell = new Border
                    {
                        BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 220)),
                        BorderThickness = new System.Windows.Thickness(1),
                        Padding = new System.Windows.Thickness(5, 8, 5, 8),
                        Background = rowIndex % 2 == 0 ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 250, 250)) : Brushes.White
                    };
                    var textBlock = new TextBlock
                    {
                        Text = data[i],
                        FontSize = 13,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    };
                    cell.Child = textBlock;
                    Grid.SetRow(cell, rowIndex);
                    Grid.SetColumn(cell, i);
                    table.Children.Add(cell);
                }
                rowIndex++;
            }

            mainGrid.Children.Add(table);
            fixedPage.Children.Add(mainGrid);

            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// Single-page class roster limited to the first twenty classes given.
        /// </summary>
        public static async Task<FixedDocument> CreateClassListDocument(List<Class> classes)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            var page = CreateClassListPage(classes, schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Unlike the student and teacher tables, the columns here are proportional: each of the
        /// five star columns gets 714 / 5 = 142.8 units of the stretched table.
        /// </summary>
        private static PageContent CreateClassListPage(List<Class> classes, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            // Header
            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                try
                {
                    var logo = new Image
                    {
                        Width = 105,
                        Height = 105,
                        Margin = new System.Windows.Thickness(0, 0, 10, 0)
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            if (school.ShowAccreditation && !string.IsNullOrEmpty(school.AccreditationNumber))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "رقم الإعتماد: " + school.AccreditationNumber,
                    FontSize = 15,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            mainGrid.Children.Add(headerGrid);

            mainGrid.Children.Add(new TextBlock
            {
                Text = "قائمة الصفوف",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 20)
            });

            var table = new Grid();
            table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            // The headings array fixes the column count; the loop below makes one equal star
            // column per heading.
            var headers = new[] { "الرقم", "اسم الصف", "المعلم", "الجدول", "عدد الطلاب" };
            foreach (var col in headers)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            for (int i = 0; i < headers.Length; i++)
            {
                var header = new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(76, 175, 80)),
                    BorderBrush = Brushes.White,
                    BorderThickness = new System.Windows.Thickness(1),
                    Padding = new System.Windows.Thickness(5)
                };
                var headerTextBlock = new TextBlock
                {
                    Text = headers[i],
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = Brushes.White,
                    TextAlignment = System.Windows.TextAlignment.Center
                };
                header.Child = headerTextBlock;
                Grid.SetRow(header, 0);
                Grid.SetColumn(header, i);
                table.Children.Add(header);
            }

            int rowIndex = 1;
            // Take(20) keeps the first twenty classes in the order given; the rest are not
            // printed.
            foreach (var cls in classes.Take(20))
            {
                table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
                // The class name prefers the Arabic text when not null. A null Teacher or Schedule
                // prints empty. The last cell is the ClassStudents count on the object over
                // MaxStudents, so 12 entries and a maximum of 20 print "12/20".
                var data = new[] {
                    cls.ClassID.ToString(),
                    cls.ClassNameArabic ?? cls.ClassName,
                    cls.Teacher?.FullName ?? "",
                    cls.Schedule ?? "",
                    $"{cls.ClassStudents.Count}/{cls.MaxStudents}"
                };

                for (int i = 0; i < data.Length; i++)
                {
                    var cell = new Border
                    {
                        BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 220)),
                        BorderThickness = new System.Windows.Thickness(1),
                        Padding = new System.Windows.Thickness(5, 8, 5, 8),
                        Background = rowIndex % 2 == 0 ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 250, 250)) : Brushes.White
                    };
                    var textBlock = new TextBlock
                    {
                        Text = data[i],
                        FontSize = 13,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    };
                    cell.Child = textBlock;
                    Grid.SetRow(cell, rowIndex);
                    Grid.SetColumn(cell, i);
                    table.Children.Add(cell);
                }
                rowIndex++;
            }

            mainGrid.Children.Add(table);
            fixedPage.Children.Add(mainGrid);

            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// Formats at most twenty lessons into string rows and hands them to CreateGenericListPage,
        /// which knows nothing about lessons.
        /// </summary>
        public static async Task<FixedDocument> CreateLessonListDocument(List<Lesson> lessons)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // Each fallback chain ends in a literal, so no cell is null: the class name goes
            // Arabic, then Latin, then empty, and the lesson type goes Arabic, then Latin, then a
            // fixed word.
            var page = CreateGenericListPage("قائمة الدروس", new[] { "الرقم", "الصف", "التاريخ", "السورة", "النوع" }, 
                lessons.Take(20).Select(l => new[] { l.LessonID.ToString(), l.Class?.ClassNameArabic ?? l.Class?.ClassName ?? "", l.LessonDate.ToString("dd/MM/yyyy"), l.SurahNameArabic ?? l.SurahName ?? "", l.LessonTypeArabic ?? l.LessonType ?? "درس" }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Optionally narrows the records to one calendar day, keeps the first thirty and spreads
        /// them over pages of twenty rows.
        /// </summary>
        public static async Task<FixedDocument> CreateAttendanceListDocument(List<Attendance> attendances, DateTime? filterDate = null)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // Comparing .Date on both sides ignores the time of day, so any record on the chosen
            // day matches. Without a filter the caller's list is used directly; it is only read.
            var filtered = filterDate.HasValue ? attendances.Where(a => a.AttendanceDate.Date == filterDate.Value.Date).ToList() : attendances;
            // The index is taken after filtering, so the first column is a running number from 1
            // to 30 rather than an ID. It keeps counting across pages, so the second page starts
            // at 21. A null Student or Class gives an empty cell, and Status prints as stored.
            var rows = filtered.Take(30).Select((a, index) => new[] { 
                    (index + 1).ToString(),
                    a.Student?.FullNameArabic ?? "",
                    a.Class?.ClassNameArabic ?? "",
                    a.AttendanceDate.ToString("dd/MM/yyyy"),
                    a.Status
                }).ToList();
            // Twenty rows fit below the header of one page, so the rest go on a second page. An
            // empty list still gives one page.
            for (int start = 0; start == 0 || start < rows.Count; start += 20)
            {
                // With a filter the title carries the day as dd/MM/yyyy. It repeats on every page,
                // along with the full school header.
                var page = CreateGenericListPage(
                    filterDate.HasValue ? $"قائمة الحضور - {filterDate.Value:dd/MM/yyyy}" : "قائمة الحضور",
                    new[] { "الرقم", "الطالب", "الصف", "التاريخ", "الحالة" },
                    rows.Skip(start).Take(20).ToList(),
                    schoolInfo);
                document.Pages.Add(page);
            }

            return document;
        }

        /// <summary>
        /// One page with the first twenty progress records, in six equal columns of 119 units.
        /// </summary>
        public static async Task<FixedDocument> CreateMemorizationListDocument(List<MemorizationProgress> progress)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // SurahNameArabic falls back to SurahName when null. The last cell appends a percent
            // sign to CompletionPercentage, so 75 prints as "75%".
            var page = CreateGenericListPage("قائمة تقدم الحفظ", new[] { "الرقم", "الطالب", "السورة", "الجزء", "الحالة", "النسبة" }, 
                progress.Take(20).Select(p => new[] { p.ProgressID.ToString(), p.Student?.FullNameArabic ?? "", p.SurahNameArabic ?? p.SurahName, p.JuzNumber.ToString(), p.Status, $"{p.CompletionPercentage}%" }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// One page of at most twenty assessments; the seven star columns share 714 units, 102
        /// each.
        /// </summary>
        public static async Task<FixedDocument> CreateAssessmentListDocument(List<Assessment> assessments)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // The four score columns are nullable. ?.ToString() yields null for a missing score
            // and ?? prints a dash, so an absent score never shows as an empty cell.
            var page = CreateGenericListPage("قائمة التقييمات", new[] { "الرقم", "الطالب", "التاريخ", "التجويد", "الطلاقة", "الحفظ", "الإجمالي" }, 
                assessments.Take(20).Select(a => new[] { a.AssessmentID.ToString(), a.Student?.FullNameArabic ?? "", a.AssessmentDate.ToString("dd/MM/yyyy"), a.TajweedScore?.ToString() ?? "-", a.FluencyScore?.ToString() ?? "-", a.MemorizationScore?.ToString() ?? "-", a.OverallScore?.ToString() ?? "-" }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Shared table page for reports whose rows arrive already formatted as strings; the caller
        /// decides the title, headings, row order and row limit. The columns are equal star widths,
        /// one per heading, and each row's i-th string goes in column i, so rows need as many
        /// entries as there are headings.
        /// </summary>
        private static PageContent CreateGenericListPage(string title, string[] headers, List<string[]> data, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            // Same 120-unit logo column as the dedicated list pages, so every report header lines
            // up alike.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // A missing or unloadable logo leaves column 0 empty; the report still prints.
            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                try
                {
                    var logo = new Image
                    {
                        Width = 105,
                        Height = 105,
                        Margin = new System.Windows.Thickness(0, 0, 10, 0)
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            // The accreditation line appears on generic reports under the same two conditions as
            // elsewhere.
            if (school.ShowAccreditation && !string.IsNullOrEmpty(school.AccreditationNumber))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "رقم الإعتماد: " + school.AccreditationNumber,
                    FontSize = 15,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            mainGrid.Children.Add(headerGrid);

            // The caller's title takes the place of the fixed titles on the dedicated list pages,
            // at the same size, 16.
            mainGrid.Children.Add(new TextBlock
            {
                Text = title,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 10, 0, 20)
            });

            var table = new Grid();
            // Heading row 0 is defined before the data loop adds one Auto row per entry.
            table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            // Star columns divide the table equally: six headings give 714 / 6 = 119 units each,
            // and four give 178.5.
            foreach (var header in headers)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            for (int i = 0; i < headers.Length; i++)
            {
                var headerCell = new Border
                {
                    Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(76, 175, 80)),
                    BorderBrush = Brushes.White,
                    BorderThickness = new System.Windows.Thickness(1),
                    Padding = new System.Windows.Thickness(5)
                };
                var headerTextBlock = new TextBlock
                {
                    Text = headers[i],
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Foreground = Brushes.White,
                    TextAlignment = System.Windows.TextAlignment.Center
                };
                headerCell.Child = headerTextBlock;
                Grid.SetRow(headerCell, 0);
                Grid.SetColumn(headerCell, i);
                table.Children.Add(headerCell);
            }

            // Numbering starts under the heading row. Each page is built from rowIndex 1, so on
            // multi-page reports every page starts with a white row.
            int rowIndex = 1;
            // There is no Take here: the page draws every row it receives. The callers' Take(20)
            // and their paging loops are what keep a page to twenty rows.
            foreach (var row in data)
            {
                table.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
                // Iterates over the row's own length, so a short row leaves its trailing columns
                // without a cell or border.
                for (int i = 0; i < row.Length; i++)
                {
                    // Even rowIndex values get the faint fill, matching the dedicated tables.
                    var cell = new Border
                    {
                        BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 220, 220)),
                        BorderThickness = new System.Windows.Thickness(1),
                        Padding = new System.Windows.Thickness(5, 8, 5, 8),
                        Background = rowIndex % 2 == 0 ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 250, 250)) : Brushes.White
                    };
                    var textBlock = new TextBlock
                    {
                        Text = row[i],
                        FontSize = 13,
                        TextAlignment = System.Windows.TextAlignment.Center,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    };
                    cell.Child = textBlock;
                    Grid.SetRow(cell, rowIndex);
                    Grid.SetColumn(cell, i);
                    table.Children.Add(cell);
                }
                rowIndex++;
            }

            mainGrid.Children.Add(table);
            fixedPage.Children.Add(mainGrid);

            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// Single receipt for one payment. The student's name comes from the Student navigation on
        /// the payment and prints empty when that is null.
        /// </summary>
        public static async Task<FixedDocument> CreatePaymentReceiptDocument(Payment payment)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            var page = CreatePaymentReceiptPage(payment, schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Receipt layout: a header without the accreditation line, a coloured title, the receipt
        /// number, seven label/value rows plus an optional notes row, a divider, and a footer with
        /// the print date and time.
        /// </summary>
        private static PageContent CreatePaymentReceiptPage(Payment payment, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                try
                {
                    // This logo has no margin, so the 105-unit image leaves 15 units of its
                    // 120-unit column free.
                    var logo = new Image
                    {
                        Width = 105,
                        Height = 105
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Email))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = school.Email + " :البريد",
                    FontSize = 15,
                    Margin = new System.Windows.Thickness(0, 3, 0, 0),
                    TextAlignment = System.Windows.TextAlignment.Right,
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                });
            }

            // The text column follows the same rule as the other headers; there is no
            // accreditation line on payment receipts.
            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            mainGrid.Children.Add(headerGrid);

            mainGrid.Children.Add(new TextBlock
            {
                Text = "وصل دفع",
                FontSize = 28,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 20, 0, 10),
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(205, 133, 63))
            });

            // ReceiptNumber is concatenated as stored, so a null number prints the label alone.
            mainGrid.Children.Add(new TextBlock
            {
                Text = "رقم الوصل: " + payment.ReceiptNumber,
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 5, 0, 30),
                Foreground = Brushes.DarkGreen
            });

            // The details get extra space above and below (20 and 30), on top of the receipt
            // number's 30-unit bottom margin.
            var details = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new System.Windows.Thickness(0, 20, 0, 30)
            };

            // Amount uses N2, which gives group separators and two decimals in the current
            // culture; 1500 prints as 1,500.00 under an English culture, followed by a fixed
            // suffix. Both dates use dd/MM/yyyy.
            var rows = new[]
            {
                ("اسم الطالب:", payment.Student?.FullNameArabic ?? ""),
                ("نوع الاشتراك:", payment.PaymentTypeArabic),
                ("المبلغ:", $"{payment.Amount:N2} دج"),
                ("تاريخ الدفع:", payment.PaymentDate.ToString("dd/MM/yyyy")),
                ("تاريخ الاستحقاق:", payment.DueDate.ToString("dd/MM/yyyy")),
                ("الحالة:", payment.StatusArabic),
                ("طريقة الدفع:", payment.PaymentMethodArabic)
            };

            foreach (var (label, value) in rows)
            {
                var row = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    FlowDirection = System.Windows.FlowDirection.RightToLeft,
                    Margin = new System.Windows.Thickness(0, 0, 0, 12)
                };

                var labelBlock = new TextBlock
                {
                    Text = label,
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.Bold,
                    TextAlignment = System.Windows.TextAlignment.Right,
                    Margin = new System.Windows.Thickness(0, 0, 10, 0)
                };
                row.Children.Add(labelBlock);

                // The colour is chosen by comparing the label text. The amount row gets a fixed
                // colour, and the status row is Green only when payment.Status is exactly "Paid"
                // and Orange otherwise. Changing either label string in rows above turns that row
                // black.
                var valueBlock = new TextBlock
                {
                    Text = value,
                    FontSize = 18,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    MinWidth = 300,
                    Foreground = label == "المبلغ:" ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 125, 50))
                        : label == "الحالة:" ? (payment.Status == "Paid" ? Brushes.Green : Brushes.Orange)
                        : Brushes.Black
                };
                row.Children.Add(valueBlock);

                details.Children.Add(row);
            }

            // The notes row appears only when Notes is non-empty. It follows the seven fixed rows
            // in the same layout, without colouring.
            if (!string.IsNullOrEmpty(payment.Notes))
            {
                var notesRow = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    FlowDirection = System.Windows.FlowDirection.RightToLeft,
                    Margin = new System.Windows.Thickness(0, 0, 0, 12)
                };

                var notesLabel = new TextBlock
                {
                    Text = "ملاحظات:",
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.Bold,
                    TextAlignment = System.Windows.TextAlignment.Right,
                    Margin = new System.Windows.Thickness(0, 0, 10, 0)
                };
                notesRow.Children.Add(notesLabel);

                var notesValue = new TextBlock
                {
                    Text = payment.Notes,
                    FontSize = 18,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    MinWidth = 300
                };
                notesRow.Children.Add(notesValue);

                details.Children.Add(notesRow);
            }

            mainGrid.Children.Add(details);

            // A 2-unit filled rectangle stretches across the content width as a divider, with 30
            // units of space above and below.
            mainGrid.Children.Add(new System.Windows.Shapes.Rectangle
            {
                Height = 2,
                Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(205, 133, 63)),
                Margin = new System.Windows.Thickness(0, 30, 0, 30)
            });

            var footer = new StackPanel
            {
                Margin = new System.Windows.Thickness(0, 20, 0, 0)
            };

            // The print date and time, to the minute, come from the local clock when the page is
            // built.
            footer.Children.Add(new TextBlock
            {
                Text = $"تاريخ الطباعة: {DateTime.Now:dd/MM/yyyy HH:mm}",
                FontSize = 12,
                Foreground = Brushes.Gray,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 0, 0, 20)
            });

            // Fixed closing line in the same colour as the title and divider.
            footer.Children.Add(new TextBlock
            {
                Text = "شكراً لكم",
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(205, 133, 63))
            });

            mainGrid.Children.Add(footer);

            fixedPage.Children.Add(mainGrid);
            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// One page with the first twenty salary records; MonthYear prints as the stored text.
        /// </summary>
        public static async Task<FixedDocument> CreateSalaryListDocument(List<TeacherSalary> salaries)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // Amount gets N2 plus the same fixed suffix as the receipts. A null Teacher prints an
            // empty name.
            var page = CreateGenericListPage("كشف رواتب المعلمين", new[] { "الرقم", "المعلم", "الشهر", "المبلغ", "تاريخ الدفع" }, 
                salaries.Take(20).Select(s => new[] { s.SalaryID.ToString(), s.Teacher?.FullName ?? "", s.MonthYear, s.Amount.ToString("N2") + " دج", s.PaymentDate.ToString("dd/MM/yyyy") }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Prints a donation on the shared CreateReceiptPage with five fields built here; nothing
        /// beyond the donation itself is read.
        /// </summary>
        public static async Task<FixedDocument> CreateDonationReceiptDocument(Donation donation)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // Field order here is print order, top to bottom. ReceiptNumber goes to the centred
            // line under the title instead of the field list.
            var page = CreateReceiptPage("وصل استلام تبرع", donation.ReceiptNumber,
                new[] { ("اسم المتبرع:", donation.DonorName), ("المبلغ:", $"{donation.Amount:N2} دج"), ("الجهة المستفيدة:", donation.Destination), ("تاريخ التبرع:", donation.DonationDate.ToString("dd/MM/yyyy")), ("نوع التبرع:", donation.DonationType) },
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// One page of at most twenty expenses in five equal columns.
        /// </summary>
        public static async Task<FixedDocument> CreateExpenseReportDocument(List<Expense> expenses)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // CategoryArabic and Description print as they are; a null value gives an empty cell.
            var page = CreateGenericListPage("تقرير المصروفات", new[] { "الرقم", "الفئة", "الوصف", "المبلغ", "التاريخ" },
                expenses.Take(20).Select(e => new[] { e.ExpenseID.ToString(), e.CategoryArabic, e.Description, e.Amount.ToString("N2") + " دج", e.ExpenseDate.ToString("dd/MM/yyyy") }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// Zakat receipt on the shared receipt page, using five fields taken from the record.
        /// </summary>
        public static async Task<FixedDocument> CreateZakatReceiptDocument(ZakatCollection zakat)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // The type and distribution status are stored text printed as they are; the amount
            // uses N2 plus the fixed suffix.
            var page = CreateReceiptPage("وصل استلام زكاة", zakat.ReceiptNumber,
                new[] { ("اسم المزكي:", zakat.ContributorName), ("المبلغ:", $"{zakat.Amount:N2} دج"), ("نوع الزكاة:", zakat.ZakatType), ("تاريخ التحصيل:", zakat.CollectionDate.ToString("dd/MM/yyyy")), ("حالة التوزيع:", zakat.DistributionStatus) },
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// One page with the first twenty zakat records in six equal columns.
        /// </summary>
        public static async Task<FixedDocument> CreateZakatReportDocument(List<ZakatCollection> zakatList)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // The column order of the row array matches the six headings: ID, name, amount, type,
            // date, status.
            var page = CreateGenericListPage("تقرير الزكاة والصدقات", new[] { "الرقم", "اسم المزكي", "المبلغ", "النوع", "التاريخ", "الحالة" },
                zakatList.Take(20).Select(z => new[] { z.ZakatID.ToString(), z.ContributorName, z.Amount.ToString("N2") + " دج", z.ZakatType, z.CollectionDate.ToString("dd/MM/yyyy"), z.DistributionStatus }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// One page with the first twenty donations; the receipt fields of each donation appear
        /// here as table cells.
        /// </summary>
        public static async Task<FixedDocument> CreateDonationsReportDocument(List<Donation> donations)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // Destination and DonationType print as stored; the amount is formatted like the
            // donation receipt's.
            var page = CreateGenericListPage("تقرير التبرعات", new[] { "الرقم", "اسم المتبرع", "المبلغ", "الجهة", "التاريخ", "النوع" },
                donations.Take(20).Select(d => new[] { d.DonationID.ToString(), d.DonorName, d.Amount.ToString("N2") + " دج", d.Destination, d.DonationDate.ToString("dd/MM/yyyy"), d.DonationType }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// One page with the first twenty payments, a summary form of the payment receipt.
        /// </summary>
        public static async Task<FixedDocument> CreatePaymentsReportDocument(List<Payment> payments)
        {
            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new System.Windows.Size(794, 1123);

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // A missing Student prints a fixed Arabic placeholder instead of an empty cell; the
            // type and status use their Arabic properties.
            var page = CreateGenericListPage("تقرير المدفوعات", new[] { "الرقم", "الطالب", "المبلغ", "النوع", "التاريخ", "الحالة" },
                payments.Take(20).Select(p => new[] { p.PaymentID.ToString(), p.Student?.FullNameArabic ?? "غير محدد", p.Amount.ToString("N2") + " دج", p.PaymentTypeArabic, p.PaymentDate.ToString("dd/MM/yyyy"), p.StatusArabic }).ToList(), 
                schoolInfo);
            document.Pages.Add(page);

            return document;
        }

        /// <summary>
        /// This is the only builder that does not set the paginator's page size and does not cap
        /// the rows. Every transaction passed in becomes a row, twenty rows a page.
        /// </summary>
        public static async Task<FixedDocument> CreateFinancialTransactionsDocument(List<QuranTeachingApp.Views.Pages.TransactionItem> transactions)
        {
            // This document has no PageSize on its paginator; each page's size comes only from the
            // 794 by 1123 FixedPage.
            var document = new FixedDocument();

            using var context = new QuranDbContext();
            var settingsList = await context.Settings.ToListAsync();
            var schoolInfo = new SchoolInfo
            {
                Name = GetSetting(settingsList, "SchoolName"),
                Address = GetSetting(settingsList, "Address"),
                Phone = GetSetting(settingsList, "Phone"),
                Mobile = GetSetting(settingsList, "Mobile"),
                Email = GetSetting(settingsList, "Email"),
                LogoPath = GetSetting(settingsList, "LogoPath"),
                AccreditationNumber = GetSetting(settingsList, "AccreditationNumber"),
                ShowAccreditation = GetSetting(settingsList, "ShowAccreditation") == "True"
            };
            // Four headings, so each column gets 178.5 of the 714 units.
            var headers = new[] { "التاريخ", "النوع", "الوصف", "المبلغ" };
            // Amount goes into the row as it is. It is already text, since the rows are string
            // arrays, so its formatting is decided by TransactionItem. Date is formatted
            // dd/MM/yyyy.
            var data = transactions.Select(t => new[] { t.Date.ToString("dd/MM/yyyy"), t.Type, t.Description, t.Amount }).ToList();
            // The transactions page reuses the generic table, so its four columns each get a
            // quarter of the content width.
            // Twenty rows fit below the header of one page, so longer lists go on further pages.
            for (int start = 0; start == 0 || start < data.Count; start += 20)
            {
                // With 45 transactions, start takes 0, 20 and 40, giving pages of 20, 20 and 5
                // rows, each with the full header and the same title.
                var page = CreateGenericListPage("المعاملات المالية", headers, data.Skip(start).Take(20).ToList(), schoolInfo);
                document.Pages.Add(page);
            }

            return document;
        }

        /// <summary>
        /// Shared receipt page for donation and zakat receipts; the caller supplies the title,
        /// receipt number and label/value pairs. The header shows the name, address and phones
        /// only, with no email or accreditation line, and the footer ends with a fixed closing
        /// line.
        /// </summary>
        private static PageContent CreateReceiptPage(string title, string receiptNumber, (string, string)[] fields, SchoolInfo school)
        {
            var pageContent = new PageContent();
            var fixedPage = new FixedPage
            {
                Width = 794,
                Height = 1123,
                Background = Brushes.White
            };

            var mainGrid = new StackPanel
            {
                Width = 794 - 80,
                Margin = new System.Windows.Thickness(40),
                FlowDirection = System.Windows.FlowDirection.RightToLeft
            };

            var headerGrid = new Grid
            {
                Margin = new System.Windows.Thickness(0, 0, 0, 20),
                FlowDirection = System.Windows.FlowDirection.LeftToRight
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(120) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            if (!string.IsNullOrEmpty(school.LogoPath) && File.Exists(school.LogoPath))
            {
                try
                {
                    // As on the payment receipt, the logo has no margin and sits in a 120-unit
                    // column.
                    var logo = new Image
                    {
                        Width = 105,
                        Height = 105
                    };
                    logo.Source = new BitmapImage(new Uri(school.LogoPath));
                    Grid.SetColumn(logo, 0);
                    headerGrid.Children.Add(logo);
                }
                catch { }
            }

            var headerText = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };

            headerText.Children.Add(new TextBlock
            {
                Text = school.Name,
                FontSize = 27,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new System.Windows.Thickness(0, 0, 0, 5),
                TextAlignment = System.Windows.TextAlignment.Right
            });

            if (!string.IsNullOrEmpty(school.Address))
            {
                headerText.Children.Add(new TextBlock
                {
                    Text = "العنوان: " + school.Address,
                    FontSize = 16.5,
                    Margin = new System.Windows.Thickness(0, 0, 0, 3),
                    TextAlignment = System.Windows.TextAlignment.Right
                });
            }

            headerText.Children.Add(new TextBlock
            {
                Text = "الهاتف: " + school.Phone + " | الجوال: " + school.Mobile,
                FontSize = 15,
                TextAlignment = System.Windows.TextAlignment.Right
            });

            // The text column holds at most three lines here: name, optional address and phones.
            Grid.SetColumn(headerText, 1);
            headerGrid.Children.Add(headerText);

            mainGrid.Children.Add(headerGrid);

            // The title takes the caller's text at size 28, in the same fixed colour as the
            // divider and the closing line.
            mainGrid.Children.Add(new TextBlock
            {
                Text = title,
                FontSize = 28,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 20, 0, 10),
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 80, 22))
            });

            // A null receiptNumber leaves only the label, since string concatenation treats null
            // as empty.
            mainGrid.Children.Add(new TextBlock
            {
                Text = "رقم الوصل: " + receiptNumber,
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 5, 0, 30),
                Foreground = Brushes.DarkGreen
            });

            // Details
            var detailsPanel = new StackPanel
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new System.Windows.Thickness(0, 20, 0, 30)
            };

            // The tuples are unnamed, (string, string), so deconstruction is by position: label
            // first, value second. A null value prints an empty cell.
            foreach (var (label, value) in fields)
            {
                var row = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    FlowDirection = System.Windows.FlowDirection.RightToLeft,
                    Margin = new System.Windows.Thickness(0, 0, 0, 12)
                };

                // There is no per-label colouring here, unlike the payment receipt, and no
                // TextAlignment is set.
                var labelBlock = new TextBlock
                {
                    Text = label,
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new System.Windows.Thickness(0, 0, 10, 0)
                };
                row.Children.Add(labelBlock);

                var valueBlock = new TextBlock
                {
                    Text = value,
                    FontSize = 18,
                    MinWidth = 300
                };
                row.Children.Add(valueBlock);

                detailsPanel.Children.Add(row);
            }
            mainGrid.Children.Add(detailsPanel);

            // The divider has the same 2-unit height and 30-unit spacing as on the payment
            // receipt.
            mainGrid.Children.Add(new System.Windows.Shapes.Rectangle
            {
                Height = 2,
                Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 80, 22)),
                Margin = new System.Windows.Thickness(0, 30, 0, 30)
            });

            // Footer
            var footer = new StackPanel
            {
                Margin = new System.Windows.Thickness(0, 20, 0, 0)
            };

            // Local time of building, to the minute, centred above the closing line.
            footer.Children.Add(new TextBlock
            {
                Text = $"تاريخ الطباعة: {DateTime.Now:dd/MM/yyyy HH:mm}",
                FontSize = 12,
                Foreground = Brushes.Gray,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new System.Windows.Thickness(0, 0, 0, 20)
            });

            footer.Children.Add(new TextBlock
            {
                Text = "جزاكم الله خيراً",
                FontSize = 20,
                FontWeight = System.Windows.FontWeights.Bold,
                TextAlignment = System.Windows.TextAlignment.Center,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(45, 80, 22))
            });

            mainGrid.Children.Add(footer);

            fixedPage.Children.Add(mainGrid);
            pageContent.Child = fixedPage;
            return pageContent;
        }

        /// <summary>
        /// Searches linearly for the first row whose SettingKey equals key exactly; string == is
        /// ordinal, so case matters. A missing key and a null SettingValue both give "", which is
        /// why SchoolInfo fields are never null. With duplicate keys, the first row in the order
        /// the query returned wins.
        /// </summary>
        private static string GetSetting(List<Setting> settings, string key)
        {
            return settings.FirstOrDefault(s => s.SettingKey == key)?.SettingValue ?? "";
        }
    }
}
