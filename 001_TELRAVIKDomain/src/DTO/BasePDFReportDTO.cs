/*
 * Builds PDF reports with MigraDoc: a subclass implements CreateDocument to fill the protected
 * Document with sections from CreatePage and content from the title, table and info helpers, and
 * Export renders that document with PdfSharpCore and saves it. Export starts each report cycle. It
 * stores the chosen sections read by PutSectionInReport, stamps the time printed in headers and
 * resets the page counter that CreatePage increments. Column widths are fractions of the usable
 * page width, and the info helpers shade odd rows gray and draw a box around the table.
 * ChangedPage compares the rendered page count with that counter to move overflowing content onto
 * a fresh titled page. GetFoodReport flattens a formulation's foods, expanding blends, into the
 * sorted Food list that subclasses print.
 */
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Class to Report Pdf.
    /// </summary>
    public abstract class BasePDFReportDTO
    {
        #region Properties

        /// <summary>
        /// Get: The Report section wil sended in download.
        /// </summary>
        public IDictionary<ReportSectionTypeEnum, ReportSectionDTO> ReportSection;

        /// <summary>
        /// Document to Create PDF.
        /// </summary>
        protected Document Document;

        /// <summary>
        /// Document Renderer to Create PDF.
        /// </summary>
        protected DocumentRenderer DocumentRenderer;

        /// <summary>
        /// Quantity Pages.
        /// </summary>
        protected int PageQuantity;

        /// <summary>
        /// Date create pdf.
        /// </summary>
        protected DateTime DateTime;

        /// <summary>
        /// Name Report.
        /// </summary>
        protected string ReportName;

        /// <summary>
        /// Formulation Status.
        /// </summary>
        protected FormulationnStatusTypeEnum FormulationnStatusTypeEnum;

        /// <summary>
        /// Food shown in the report.
        /// </summary>
        public ICollection<Food> Food { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Registers, once and before the first report renders, how images are read and, where
        /// Arial is not installed (Linux), which font files stand for the font names the reports use.
        /// </summary>
        static BasePDFReportDTO()
        {
            ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            if (!File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf")))
            {
                // GlobalFontSettings is static in PdfSharpCore, so the resolver applies to every
                // document rendered in the process.
                GlobalFontSettings.FontResolver = new PDFFontResolver();
            }
        }

        /// <summary>
        /// This method wil create the report document.
        /// </summary>
        public abstract Document CreateDocument();

        /// <summary>
        /// This method wil get normal test pdf.
        /// </summary>
        protected Font GetNormalFont()
        {
            // Each font helper builds a new Font on every call, so a caller that edits a returned
            // font cannot alter fonts returned earlier.
            return new Font
            {
                Name = "Arial",
                Size = 6
            };
        }

        /// <summary>
        /// This method wil get label test pdf.
        /// </summary>
        protected Font GetLabelFont()
        {
            return new Font
            {
                Name = "Arial",
                Size = 6,
                Bold = true
            };
        }

        /// <summary>
        /// This method wil get header and footer test pdf.
        /// </summary>
        protected Font GetHeaderFooterFont()
        {
            return new Font
            {
                Name = "Arial",
                Size = 6
            };
        }

        /// <summary>
        /// This method wil get title test pdf.
        /// </summary>
        public Font GetTitleFont()
        {
            // This green (55, 181, 81) is the same colour CreateSubtitle uses to shade its band.
            return new Font
            {
                Color = new Color(55, 181, 81),
                Name = "Arial",
                Size = 20
            };
        }

        /// <summary>
        /// This method wil get subtitle test pdf.
        /// </summary>
        public Font GetSubtitleFont()
        {
            return new Font
            {
                Color = new Color(000, 000, 000),
                Name = "Arial",
                Size = 9,
                Bold = true
            };
        }

        /// <summary>
        /// This method wil gerar a new page with header and footer.
        /// </summary>
        protected Section CreatePage()
        {
            // Each call opens a new MigraDoc section. PageQuantity counts the sections made since
            // Export reset it, and that count is the number printed in the header.
            var result = Document.AddSection();
            PageQuantity++;
            var page = result.PageSetup;
            // Only the FirstPage header and footer are filled below, so if the section's content
            // spills onto another page, that page gets the empty primary header and footer.
            page.DifferentFirstPageHeaderFooter = true;

            // PDF Settings.
            page.HeaderDistance = Unit.FromCentimeter(0.5);
            page.FooterDistance = Unit.FromCentimeter(0.5);
            page.PageFormat = PageFormat.A4;
            // With A4 at 21 cm wide and 0.8 cm side margins, the usable width returned by
            // GetSectionWidth is 19.4 cm.
            page.PageWidth = Unit.FromCentimeter(21);
            page.PageHeight = Unit.FromCentimeter(29.7);
            page.Orientation = Orientation.Portrait;
            page.LeftMargin = Unit.FromCentimeter(0.8);
            page.BottomMargin = Unit.FromCentimeter(2);
            page.RightMargin = Unit.FromCentimeter(0.8);
            page.TopMargin = Unit.FromCentimeter(1.2);

            // Uses the time Export captured, so every page of one export shows the same
            // day/month/year hours:minutes.
            var paragraphHeader = result.Headers.FirstPage.AddParagraph(DateTime.ToString("dd/MM/yyyy HH:mm"));
            paragraphHeader.Format.Alignment = ParagraphAlignment.Right;
            paragraphHeader.Format.Font = GetNormalFont();

            // The counter is read after the increment, so the first page created shows 1 and the
            // second shows 2.
            var paragraphHeader2 = result.Headers.FirstPage.AddParagraph(PageQuantity.ToString());
            paragraphHeader2.Format.Alignment = ParagraphAlignment.Right;
            paragraphHeader2.Format.Font = GetNormalFont();

            // The footer is a one-column table sized to the full usable width, holding the
            // localized footer text with single lines above and below it.
            var table = result.Footers.FirstPage.AddTable();
            table.Format.Font = GetHeaderFooterFont();
            this.AddColumn(table, 1);

            // Create footer info
            var row = table.AddRow();
            row.TopPadding = Unit.FromCentimeter(0.07);
            row.BottomPadding = Unit.FromCentimeter(0.07);

            var cell = row[0];
            cell.AddParagraph(StringsWords.Footer);
            cell.VerticalAlignment = VerticalAlignment.Center;
            cell.Format.Alignment = ParagraphAlignment.Center;
            cell.Format.Font = GetHeaderFooterFont();

            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Top, BorderStyle.Single, 0.50);
            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Bottom, BorderStyle.Single, 0.50);
            return result;
        }

        /// <summary>
        /// This method wil gerar size a page percent.
        /// </summary>
        /// <param name="percent">Percent.</param>
        /// <param name="section">Document Section.</param>
        protected Unit GetWidthPercent(Section section, double percent)
        {
            // Percent is a fraction, not a whole number. On a page from CreatePage, 0.15 gives
            // 19.4 × 0.15 = 2.91 cm.
            return Unit.FromCentimeter(GetSectionWidth(section) * percent);
        }

        /// <summary>
        /// This method wil gerar the size a page.
        /// </summary>
        /// <param name="section">Section Document.</param>
        protected double GetSectionWidth(Section section)
        {
            // Reads the section's own PageSetup, so the result follows whatever margins and width
            // CreatePage set.
            return section.PageSetup.PageWidth.Centimeter - section.PageSetup.LeftMargin.Centimeter - section.PageSetup.RightMargin.Centimeter;
        }

        /// <summary>
        /// This method wil gerar the Title with the logos.
        /// </summary>
        protected void CreateTitle(string reportName)
        {
            // Writes into the last section, so CreatePage must run first. Builds a bordered
            // 15/70/15 table with a logo in each outer cell and the report name in the middle.
            var lastSection = Document.LastSection;

            // Table structure
            var table = lastSection.AddTable();
            table.Borders = new Borders { Color = new Color(000, 000, 000), Width = 1 };
            table.AddColumn(GetWidthPercent(lastSection, 0.15));
            var column = table.AddColumn(GetWidthPercent(lastSection, 0.70));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font = GetTitleFont();
            table.AddColumn(GetWidthPercent(lastSection, 0.15));

            // Create logo and report name
            var rowMaster = table.AddRow();
            rowMaster.TopPadding = Unit.FromCentimeter(0.10);
            rowMaster.BottomPadding = Unit.FromCentimeter(0.10);

            rowMaster.Format.Alignment = ParagraphAlignment.Center;
            var paragraph = rowMaster.Cells[1].AddParagraph(reportName);
            // For an optimized formulation, the localized word is appended in lower case inside
            // parentheses. It uses the bold subtitle font, recoloured to the paragraph's format
            // font colour.
            if (FormulationnStatusTypeEnum.Optmized == FormulationnStatusTypeEnum)
            {
                paragraph.AddFormattedText(string.Format(" ({0})", StringsWords.Optimized.ToLower()), GetSubtitleFont()).Font.Color = paragraph.Format.Font.Color;
            }
            // Hiding these right borders removes the inner lines between logo, name and second
            // logo and leaves the outer frame.
            rowMaster.Cells[1].Borders.Right.Visible = false;
            rowMaster.Cells[0].Borders.Right.Visible = false;

            // Both logos are read from files in the application base directory, so those files
            // must ship with the application.
            var imageLogoSyradexSmall = rowMaster.Cells[0].AddImage(ImageSource.FromFile(Path.Combine(System.AppContext.BaseDirectory, "logo-syradex-xxdpi.jpg"), 100));

            var imageLogoSyradexEnterprise = rowMaster.Cells[2].AddImage(ImageSource.FromFile(Path.Combine(System.AppContext.BaseDirectory, "logo-syradex-enterprise.png"), 100));
        }

        /// <summary>
        /// This method wil gerar a new page Title formulação.
        /// </summary>
        protected void CreateSubtitle(string name)
        {
            var lastSection = Document.LastSection;
            // The empty paragraph adds vertical space between earlier content and the band.
            lastSection.AddParagraph(string.Empty);


            // Table structure
            var table = lastSection.AddTable();
            // One column spanning the whole usable width (fraction 1), shaded green. The bold
            // subtitle font is turned white so the text reads on the green.
            table.Shading = new Shading { Color = new Color(55, 181, 81) };
            table.Borders = new Borders { Color = new Color(000, 000, 000), Width = 1 };
            var column = table.AddColumn(GetWidthPercent(lastSection, 1));
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font = GetSubtitleFont();
            column.Format.Font.Color = Colors.White;

            // Create subtitle row
            var row = table.AddRow();
            row.TopPadding = Unit.FromCentimeter(0.10);
            row.BottomPadding = Unit.FromCentimeter(0.10);

            row.Format.Alignment = ParagraphAlignment.Center;
            row.Cells[0].AddParagraph(name);
        }

        /// <summary>
        /// This method wil gerar a table title.
        /// </summary>
        /// <param name="columns">Description columns.</param>
        protected void CreateTableTitle(ICollection<string> columns)
        {
            // One equal-width column per label, each taking 1/n of the usable width.
            var table = Document.LastSection.AddTable();
            this.AddColumn(table, columns.Count);

            this.CreateTableTitle(table, columns);
        }
        /// <summary>
        /// This method wil gerar a table title.
        /// </summary>
        /// <param name="columns">Description columns.</param>
        protected void CreateTableTitle(ICollection<string> columns, params double[] percent)
        {
            // Makes one column per percent entry. The header row writes one label per column
            // index, so each label needs a column at its index.
            var table = Document.LastSection.AddTable();
            this.AddColumn(table, percent);

            this.CreateTableTitle(table, columns);
        }

        /// <summary>
        /// Appends one header row to a table whose columns already exist. Edges are drawn only
        /// around and between the cells of this row, across columns.Count columns, and labels
        /// follow the collection's enumeration order.
        /// </summary>
        protected void CreateTableTitle(Table table, ICollection<string> columns)
        {
            var row = table.AddRow();
            row.TopPadding = Unit.FromCentimeter(0.10);
            row.BottomPadding = Unit.FromCentimeter(0.10);

            table.SetEdge(0, 0, columns.Count, 1, Edge.Left, BorderStyle.Single, 1);
            table.SetEdge(0, 0, columns.Count, 1, Edge.Right, BorderStyle.Single, 1);
            table.SetEdge(0, 0, columns.Count, 1, Edge.Interior, BorderStyle.Single, 1);
            table.SetEdge(0, 0, columns.Count, 1, Edge.Bottom, BorderStyle.Single, 1);

            for (var index = 0; index < columns.Count; index++)
            {
                var cell = row[index];
                cell.AddParagraph(columns.ElementAt(index));
                cell.VerticalAlignment = VerticalAlignment.Center;
                cell.Format.Alignment = ParagraphAlignment.Center;
                cell.Format.Font = GetLabelFont();
            }
        }

        /// <summary>
        /// This method wil create info Formulação.
        /// </summary>
        protected void AddInfo(Table table, IDictionary<int, IDictionary<string, string>> dictionary)
        {
            // The outer key picks a column pair: pair k puts the label in column 2k
            // (right-aligned, bold) and the value in 2k+1 (centred). With key 0 holding three
            // entries and key 1 holding two, there are three rows, and the third leaves columns 2
            // and 3 empty. The table needs 2×(largest key+1) columns.
            foreach (var infoCurrent in dictionary)
            {
                var currentColumn = infoCurrent.Key;
                var infos = infoCurrent.Value;

                var currentRow = 0;
                foreach (var info in infos)
                {
                    // A row is added only when a pair runs past the existing rows, so pairs share
                    // rows rather than stacking.
                    if (table.Rows.Count <= currentRow)
                    {
                        var row = table.AddRow();
                        row.TopPadding = Unit.FromCentimeter(0.05);
                        row.BottomPadding = Unit.FromCentimeter(0.05);
                    }

                    var tableRow = table.Rows[currentRow];
                    // Shading depends only on the row index parity, so reapplying it when a later
                    // pair reaches the same row changes nothing.
                    SetShaddinRow(tableRow, currentRow);

                    var indexColumn = 0;
                    indexColumn = currentColumn * 2;
                    var cell = tableRow[indexColumn];
                    cell.AddParagraph(info.Key);
                    cell.VerticalAlignment = VerticalAlignment.Center;
                    cell.Format.Alignment = ParagraphAlignment.Right;
                    cell.Format.Font = GetLabelFont();

                    indexColumn = (currentColumn * 2) + 1;
                    var cellValue = tableRow[indexColumn];
                    cellValue.AddParagraph(info.Value);
                    cellValue.VerticalAlignment = VerticalAlignment.Center;
                    cellValue.Format.Alignment = ParagraphAlignment.Center;
                    cellValue.Format.Font = GetNormalFont();

                    currentRow++;
                }
            }
            // The box is drawn after every pair is written, so it also covers rows any pair added.
            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 1);
        }

        /// <summary>
        /// This method wil create Table.
        /// </summary>
        protected void AddInfo(IDictionary<int, IDictionary<int, string>> data, IDictionary<int, ParagraphAlignment> paragraphAlignment)
        {
            var table = Document.LastSection.AddTable();
            // The column count comes from the first row's entry count. Empty data makes
            // ElementAt(0) throw ArgumentOutOfRangeException.
            this.AddColumn(table, data.ElementAt(0).Value.Count);
            this.AddInfo(table, data, paragraphAlignment);
        }
        protected void AddInfo(IDictionary<int, IDictionary<int, string>> data, IDictionary<int, ParagraphAlignment> paragraphAlignment, double[] percent)
        {
            var table = Document.LastSection.AddTable();
            // One column per fraction in percent, then the same filling as the equal-width
            // overload.
            this.AddColumn(table, percent);
            this.AddInfo(table, data, paragraphAlignment);
        }

        /// <summary>
        /// Rows are appended in the dictionary's enumeration order. The outer key only decides
        /// odd/even shading; the inner key picks the cell and its paragraphAlignment entry, so a
        /// used inner key with no alignment entry throws KeyNotFoundException.
        /// </summary>
        protected void AddInfo(Table table, IDictionary<int, IDictionary<int, string>> data, IDictionary<int, ParagraphAlignment> paragraphAlignment)
        {
            foreach (var infoRow in data)
            {
                var currentRow = infoRow.Key;
                var infos = infoRow.Value;

                var row = table.AddRow();
                SetShaddinRow(row, currentRow);
                row.TopPadding = Unit.FromCentimeter(0.05);
                row.BottomPadding = Unit.FromCentimeter(0.05);

                foreach (var info in infos)
                {
                    var currentColumn = info.Key;
                    var cellValue = info.Value;
                    var cell = row[currentColumn];

                    cell.AddParagraph(cellValue);
                    cell.VerticalAlignment = VerticalAlignment.Center;
                    cell.Format.Alignment = paragraphAlignment[currentColumn];
                    cell.Format.Font = GetNormalFont();
                }

                // The first cell of each row is switched to the bold label font after filling,
                // overriding the normal font set in the loop, so column 0 reads as row labels.
                row[0].Format.Font = GetLabelFont();
            }
            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 1);
        }

        /// <summary>
        /// This method wil create Table.
        /// </summary>
        protected void AddInfo(Table table, IDictionary<int, IDictionary<int, string>> data, IDictionary<int, ParagraphAlignment> paragraphAlignment, IDictionary<int, Unit> rowHeight)
        {
            // Works like the previous overload, but rowHeight must hold an entry for every outer
            // key.
            foreach (var infoRow in data)
            {
                var currentRow = infoRow.Key;
                var infos = infoRow.Value;

                var row = table.AddRow();
                // The Exactly rule fixes the row at this height whatever the text length, so
                // longer text gets no extra room.
                row.Height = rowHeight[currentRow].Value;
                row.HeightRule = RowHeightRule.Exactly;
                SetShaddinRow(row, currentRow);
                row.TopPadding = Unit.FromCentimeter(0.05);
                row.BottomPadding = Unit.FromCentimeter(0.05);

                foreach (var info in infos)
                {
                    var currentColumn = info.Key;
                    var cellValue = info.Value;
                    var cell = row[currentColumn];

                    cell.AddParagraph(cellValue);
                    cell.VerticalAlignment = VerticalAlignment.Center;
                    cell.Format.Alignment = paragraphAlignment[currentColumn];
                    cell.Format.Font = GetNormalFont();
                }

                row[0].Format.Font = GetLabelFont();
            }
            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, Edge.Box, BorderStyle.Single, 1);
        }

        /// <summary>
        /// This method wil get column percent table.
        /// </summary>
        protected void AddColumn(Table table, int quantity, double percent)
        {
            // Lays out alternating pairs. Each pair spans 2/quantity of the width, split percent /
            // (1 − percent). For quantity 4 and percent 0.3 that gives 0.15, 0.35, 0.15, 0.35,
            // summing to 1.
            double firstPercent = Math.Round((1d / quantity) * 2 * percent, 10);
            double secondPercent = Math.Round((1d / quantity) * 2 * (1 - percent), 10);

            // Integer division: quantity 5 gives two pairs, four columns, and shares computed on
            // 1/5, so the widths total only 0.8 of the usable width.
            for (int index = 0; index < quantity / 2; index++)
            {
                table.AddColumn(GetWidthPercent(table.Section, firstPercent));
                table.AddColumn(GetWidthPercent(table.Section, secondPercent));
            }
        }

        /// <summary>
        /// This method wil gerar table column.
        /// </summary>
        protected void AddColumn(Table table, int quantity)
        {
            // Quantity 3 gives 0.3333333333 each, about 6.47 cm of 19.4 cm. Quantity 0 adds no
            // columns.
            double percent = Math.Round((1d / quantity), 10);
            for (int index = 0; index < quantity; index++)
            {
                table.AddColumn(GetWidthPercent(table.Section, percent));
            }
        }

        /// <summary>
        /// This method wil gerar table column.
        /// </summary>
        protected void AddColumn(Table table, params double[] percent)
        {
            // Each entry is a fraction of the usable width. The entries are not checked to sum to
            // 1.
            for (int index = 0; index < percent.Length; index++)
            {
                table.AddColumn(GetWidthPercent(table.Section, percent[index]));
            }
        }

        /// <summary>
        /// This method wil create Table Footer.
        /// </summary>
        protected void CreateTableFooter(ICollection<string> columns)
        {
            // Appends to the last table of the last section, so it must follow the table it
            // closes. The bottom edge is drawn only under this new row.
            var lastTable = Document.LastSection.LastTable;
            var row = lastTable.AddRow();
            row.TopPadding = Unit.FromCentimeter(0.10);
            row.BottomPadding = Unit.FromCentimeter(0.10);

            lastTable.SetEdge(0, lastTable.Rows.Count - 1, lastTable.Columns.Count, 1, Edge.Bottom, BorderStyle.Single, 1);

            for (var index = 0; index < columns.Count; index++)
            {
                var cell = row[index];
                cell.AddParagraph(columns.ElementAt(index));
                cell.VerticalAlignment = VerticalAlignment.Center;
                cell.Format.Alignment = ParagraphAlignment.Center;
                cell.Format.Font = GetNormalFont();
                // Bold is set after the assignment, so footer cells use the 6-point normal font in
                // bold.
                cell.Format.Font.Bold = true;
            }
        }

        /// <summary>
        /// This method wil set shaddin in gray in odd rows.
        /// </summary>
        /// <param name="row">Current Row.</param>
        /// <param name="currentRow">Current Row value.</param>
        private void SetShaddinRow(Row row, int currentRow)
        {
            // Only odd indices get light gray. Rows 0, 2, 4… keep whatever shading they already
            // had.
            if (currentRow % 2 == 1)
            {
                row.Shading = new Shading { Color = new Color(222, 222, 222) };
            }
        }

        /// <summary>
        /// Export Report PDF.
        /// </summary>
        /// <param name="path">Path Export PDF.</param>
        /// <param name="reportSection">Report Section Selected for export.</param>
        public void Export(string path, IDictionary<ReportSectionTypeEnum, ReportSectionDTO> reportSection)
        {
            // Selections, time and page counter are set before CreateDocument because
            // PutSectionInReport, the header date and CreatePage's numbering read them.
            ReportSection = reportSection;
            DateTime = DateTime.Now;
            PageQuantity = 0;
            try
            {
                // The return value is ignored, since the renderer reads the Document field.
                // CreateDocument must therefore leave the built document in Document.
                CreateDocument();
                // The true argument makes the renderer encode text as Unicode.
                var pdfRenderer = new PdfDocumentRenderer(true) { Document = Document};
                pdfRenderer.RenderDocument();
                pdfRenderer.PdfDocument.Save(path);
            }
            catch (IOException ex)
            {
                // IOExceptions become ValidationExceptions with localized text. The first two
                // HResult codes give ErrorRecordFileDisc (a format string given a newline), the
                // third gives ClosedBeforeSave, and any other gives ErrorRecordFile. Other
                // exception types pass through unchanged.
                if (ex.HResult == -2147024784 || ex.HResult == -2147024857)
                {
                    throw new ValidationException(String.Format(StringsWords.ErrorRecordFileDisc, Environment.NewLine));
                }
                else if (ex.HResult == -2147024864)
                {
                    throw new ValidationException(StringsWords.ClosedBeforeSave);
                }
                else
                {
                    throw new ValidationException(StringsWords.ErrorRecordFile);
                }
            }
        }

        /// <summary>
        /// Export Report PDF.
        /// </summary>
        /// <param name="reportSection">Report Section Selected for export.</param>
        public string Export(IDictionary<ReportSectionTypeEnum, ReportSectionDTO> reportSection)
        {
            // Follows the same steps as Export(path), but saves to a fixed report.pdf in the temp
            // folder. The return is reached only after a successful save.
            ReportSection = reportSection;
            DateTime = DateTime.Now;
            PageQuantity = 0;
            string path = null;
            try
            {
                //Path pdf file.
                path = Path.Combine(Path.GetTempPath(), "report.pdf");

                //If file exists delete.
                if (File.Exists(path))
                {
                    // The earlier file is deleted inside the try, so an IOException from a locked
                    // file gets the same translation.
                    File.Delete(path);
                }

                CreateDocument();
                var pdfRenderer = new PdfDocumentRenderer(true) { Document = Document };
                pdfRenderer.RenderDocument();
                pdfRenderer.PdfDocument.Save(path);
            }
            catch (IOException ex)
            {
                if (ex.HResult == -2147024784 || ex.HResult == -2147024857)
                {
                    throw new ValidationException(String.Format(StringsWords.ErrorRecordFileDisc, Environment.NewLine));
                }
                else if (ex.HResult == -2147024864)
                {
                    throw new ValidationException(StringsWords.ClosedBeforeSave);
                }
                else
                {
                    throw new ValidationException(StringsWords.ErrorRecordFile);
                }
            }

            return path;
        }

        /// <summary>
        /// Lays out the document built so far and compares the real page count with the sections
        /// CreatePage made. A mismatch means the last section overflowed. It then drops
        /// elementsRemoveCount trailing elements, starts a page titled with ReportName and returns
        /// true. The removed elements are not re-added here. DocumentRenderer must wrap the current
        /// Document.
        /// </summary>
        public bool ChangedPage(int elementsRemoveCount = 1)
        {
            // PrepareDocument formats the whole document on each call, so the cost grows with the
            // document.
            DocumentRenderer.PrepareDocument();
            if (DocumentRenderer.FormattedDocument.PageCount != PageQuantity)
            {
                for (int index = 0; index < elementsRemoveCount; index++) RemoveLastElement();
                CreatePage();
                CreateTitle(ReportName);
                return true;
            }
            return false;
        }

        protected void RemoveLastElement()
        {
            var elements = Document.LastSection.Elements;
            // Removes the last block-level element of the last section, for example the table just
            // added.
            elements.RemoveObjectAt(elements.Count - 1);
        }

        /// <summary>
        /// Verifica se uma seção do pdf pode ser colocada.
        /// </summary>
        /// <param name="reportSectionType">Tipo da seção.</param>
        /// <returns>True se contém na lista que por sua vez á a escolhida pelo usuário.</returns>
        protected bool PutSectionInReport(ReportSectionTypeEnum reportSectionType)
        {
            // True only when the type is present in the dictionary Export stored and marked
            // IsSelected; a missing key gives false. Before any Export, ReportSection is null and
            // this throws NullReferenceException.
            if (ReportSection.ContainsKey(reportSectionType) && ReportSection[reportSectionType].IsSelected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Verifica se o pdf contém algum gráfico.
        /// </summary>
        protected bool IsPDFContainChart()
        {
            // Any one of the four chart sections being selected is enough.
            if (this.PutSectionInReport(ReportSectionTypeEnum.Cost_Chart)
                || this.PutSectionInReport(ReportSectionTypeEnum.Dry_Matter_Chart)
                || this.PutSectionInReport(ReportSectionTypeEnum.Natural_Matter_Chart)
                || this.PutSectionInReport(ReportSectionTypeEnum.Nutrient_Chart))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Verifica se o pdf contém informações.
        /// </summary>
        protected virtual bool PDFContainInfo()
        {
            //Se não tem Override de método
            throw new NotImplementedException(StringsWords.MethodPdf);
        }

        /// <summary>
        /// Gets the food report.
        /// </summary>
        /// <param name="formulationn">Formulation.</param>
        public void GetFoodReport(Formulationn formulationn)
        {
            // A null formulation leaves Food as it was. Otherwise Food is rebuilt from an empty
            // list.
            if (formulationn != null)
            {
                Food = new List<Food>();
                foreach (var foodAux in formulationn.Food)
                {
                    // A blend contributes its components, not itself.
                    if (foodAux is Blend)
                    {
                        foreach (var foodFormulation in ((Blend)foodAux).Food)
                        {
                            var foodBlend = foodFormulation.Value;
                            if (foodBlend != null)
                            {
                                // MixKgDryMatter is derived only when missing and both inputs
                                // exist: MixKg 10 and DryMatter 0.88 give 8.8. An existing value
                                // is never overwritten.
                                if (!foodBlend.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixKgDryMatter))
                                {
                                    if (foodBlend.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixKg)
                                        && foodBlend.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
                                    {
                                        var quantityFood = foodBlend.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity;
                                        var quantityDryMatter = foodBlend.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
                                        var quantity = quantityFood * quantityDryMatter;
                                        foodBlend.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter] = new FoodAttribute();
                                        foodBlend.FoodAttribute[FoodAttributeTypeEnum.MixKgDryMatter].Quantity = quantity;
                                    }
                                }
                                // Each component takes the blend's Mixer before it is listed.
                                foodBlend.Mixer = foodAux.Mixer;

                                // Null components are skipped, so the list holds no nulls and
                                // the sort below can read ViewerName.
                                Food.Add(foodBlend);
                            }
                        }
                    }
                    else
                    {
                        // Non-blend foods are added as they are, with no derived attribute.
                        Food.Add(foodAux);
                    }
                }
            }

            if (Food != null)
            {
                // Sorted ascending by ViewerName. This also runs on a list kept from an earlier
                // call when formulationn is null.
                Food = Food.OrderBy(f => f.ViewerName).ToList();
            }
        }

        /// <summary>
        /// Builds a one-column, full-width box of two fixed-height rows: the subtitle plus a colon
        /// at height 11, then the observations at rowHeightValue (default 33). The second row is
        /// odd, so it is shaded gray.
        /// </summary>
        protected void CreateObservation(string subtitle, string observations, int rowHeightValue = 33)
        {
            var table = Document.LastSection.AddTable();
            this.AddColumn(table, new double[] { 1 });

            IDictionary<int, ParagraphAlignment> trParDic = new Dictionary<int, ParagraphAlignment>();
            trParDic.Add(0, ParagraphAlignment.Center);
            // Only key 0 is read, because the table has a single column.
            trParDic.Add(1, ParagraphAlignment.Center);

            IDictionary<int, IDictionary<int, string>> data = new Dictionary<int, IDictionary<int, string>>();
            IDictionary<int, Unit> trHeight = new Dictionary<int, Unit>();

            IDictionary<int, string> tr = null;
            tr = new Dictionary<int, string>();
            tr.Add(0, subtitle + ":");
            data.Add(0, tr);
            trHeight.Add(0, new Unit(11));

            tr = new Dictionary<int, string>();
            tr.Add(0, observations);
            data.Add(1, tr);
            trHeight.Add(1, new Unit(rowHeightValue));

            this.AddInfo(table, data, trParDic, trHeight);
            // These fonts replace the label font AddInfo put on column 0: the subtitle font on the
            // first row and the normal font on the second.
            table.Rows[0][0].Format.Font = this.GetSubtitleFont();
            table.Rows[1][0].Format.Font = this.GetNormalFont();
        }

        #endregion
    }
}
