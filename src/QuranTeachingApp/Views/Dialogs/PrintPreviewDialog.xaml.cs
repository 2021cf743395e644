/*
 * Previews either a fixed document or plain report text and prints whichever was supplied. Each
 * constructor stores its input and shows the matching viewer, so a non-null _document means
 * fixed-document mode and a null one means text mode. Printing goes through the system print
 * dialog. The dialog closes with a true result only after the job is sent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents; 
using System.Windows.Controls;
using Serilog;

namespace QuranTeachingApp.Views.Dialogs
{
    public partial class PrintPreviewDialog : Window
    {
        private FixedDocument? _document;
        private string _content = string.Empty;

        public PrintPreviewDialog(FixedDocument document)
        {
            InitializeComponent();
            _document = document;
            PreviewViewer.Document = document;
            PreviewViewer.Visibility = Visibility.Visible;
            TextScrollViewer.Visibility = Visibility.Collapsed;
        }

        public PrintPreviewDialog(string content)
        {
            InitializeComponent();
            _content = content;
            PreviewContent.Text = content;
            PreviewViewer.Visibility = Visibility.Collapsed;
            TextScrollViewer.Visibility = Visibility.Visible;
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var printDialog = new PrintDialog();
                // Cancelling the print dialog returns without printing or closing, so the preview
                // stays open.
                if (printDialog.ShowDialog() == true)
                {
                    if (_document != null)
                    {
                        printDialog.PrintDocument(_document.DocumentPaginator, "طباعة");
                    }
                    else
                    {
                        var flowDoc = new FlowDocument();
                        var paragraph = new Paragraph(new Run(_content))
                        {
                            FontSize = 14,
                            FontFamily = new System.Windows.Media.FontFamily("Arial"),
                            LineHeight = 22
                        };
                        flowDoc.Blocks.Add(paragraph);
                        // The flow document is sized to the chosen printer's printable area.
                        // Setting ColumnWidth to the full width keeps the text in one column,
                        // instead of the several that a wide FlowDocument would otherwise lay out.
                        flowDoc.PageHeight = printDialog.PrintableAreaHeight;
                        flowDoc.PageWidth = printDialog.PrintableAreaWidth;
                        flowDoc.ColumnWidth = printDialog.PrintableAreaWidth;
                        // Right-to-left flow lays out the Arabic text, with 50 units of padding on
                        // every side of each page.
                        flowDoc.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                        flowDoc.PagePadding = new Thickness(50);

                        var paginator = ((IDocumentPaginatorSource)flowDoc).DocumentPaginator;
                        printDialog.PrintDocument(paginator, "تقرير");
                    }

                    MessageBox.Show("تم إرسال للطباعة بنجاح! ✅", "نجح", MessageBoxButton.OK, MessageBoxImage.Information);
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error printing document");
                MessageBox.Show("خطأ في الطباعة: " + ex.Message, "خطأ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
