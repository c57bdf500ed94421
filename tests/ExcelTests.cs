using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Model;
using OnDocOffice;
using Xunit;
using S = DocumentFormat.OpenXml.Spreadsheet;

public class ExcelTests
{
    static readonly string NL = Environment.NewLine;
    const string Id = "ABCDEF0123456789012345XYZ";

    /// <summary>
    /// Two values, "TGEDKCursor" and "Fehlt", are set to "nie"; no expected cell holds that text.
    /// The name value carries a CRLF break.
    /// </summary>
    static string Generate(string connectionstring, string tempdir, out string output)
    {
        var data = new clsDocData { Dokumentid = Id, Barcode = true, barcode_font = "I25", barcode_zusatz = "Z\r\n1" };
        foreach (var (name, value) in new[] { ("Name", "Muster\r\nZweite"), ("Adresse", "Weg 1"), ("TGEDKCursor", "nie"), ("Fehlt", "nie") })
            data.DocValues.Add(new clsDocValue { FieldName = name, Value = value });
        var dok = new clsdok();
        string result = null;
        // Files.Output returns only the printed text, so the lambda stores the returned workbook
        // in result.
        output = Files.Output(() => result = new clsExcelEdit("", "", "").Generate_Excel_in_Office(ref data, ref dok, Files.Base64("template.xlsx"), connectionstring, tempdir, Id, "Excel", "xlsx", 0, 0));
        return result;
    }

    // The text of column B's cells of the sheet, rows 1 to 5.
    static string[] ColumnB(string base64, string sheet = "Tabelle1")
    {
        using (var workbook = SpreadsheetDocument.Open(new MemoryStream(Convert.FromBase64String(base64)), false))
        {
            // Finds the sheet's part through the relationship id of the sheet with that name;
            // Single throws if no sheet, or more than one, has that name.
            var part = workbook.WorkbookPart.GetPartById(workbook.WorkbookPart.Workbook.Descendants<S.Sheet>().Single(s => s.Name == sheet).Id);
            var cells = ((WorksheetPart)part).Worksheet.Descendants<S.Cell>();
            // A missing cell gives null, which is why row 3 is expected as null in the first test.
            return Enumerable.Range(1, 5).Select(row => cells.FirstOrDefault(c => c.CellReference == "B" + row)?.InnerText).ToArray();
        }
    }

    [Fact]
    public void Generate_Excel_fills_named_cells_and_barcodes_and_quits()
    {
        string tempdir = Files.TempDir();
        string result = Generate(Files.Db, tempdir, out string output);

        // The expected barcode is built from the sixteen digits inside Id.
        string barcode = new clsExcelEdit("", "", "").Bar25I("0123456789012345");
        // CRLF in the values comes back as a plain line feed, as in convert_excel.
        Assert.Equal(new[] { "Muster\nZweite", "Weg 1", null, barcode, "Z\n1" }, ColumnB(result));
        Assert.Equal("Z\n1", ColumnB(result, "Tabelle2")[0]);
        // With a connection string the workbook is opened once under tempdir as Id plus ".xlsx",
        // then Excel quits without being shown.
        Assert.Equal("Excel: " + tempdir + Id + ".xlsx opened" + NL + "Excel: quit" + NL, output);
    }

    [Fact]
    public void Generate_Excel_quits_Excel_when_the_template_is_no_workbook()
    {
        var data = new clsDocData { Dokumentid = Id };
        var dok = new clsdok();
        // 7.png is a picture, so the call must throw; the only printed line is the quit, so Excel
        // is shut down even on failure and nothing was opened.
        string output = Files.Output(() => Assert.ThrowsAny<Exception>(() => new clsExcelEdit("", "", "").Generate_Excel_in_Office(ref data, ref dok, Files.Base64("7.png"), Files.Db, Files.TempDir(), Id, "Excel", "xlsx", 0, 0)));
        Assert.Equal("Excel: quit" + NL, output);
    }

    [Fact]
    public void Generate_Excel_without_connection_string_shows_the_finished_workbook()
    {
        string tempdir = Files.TempDir();
        string result = Generate("", tempdir, out string output);

        Assert.Equal("Muster\nZweite", ColumnB(result)[0]);
        // The returned workbook and the file left in tempdir must have the same column B.
        Assert.Equal(ColumnB(result), ColumnB(Convert.ToBase64String(File.ReadAllBytes(tempdir + Id + ".xlsx"))));
        // Without a connection string the file is opened twice and Excel is shown instead of
        // quitting.
        Assert.Equal("Excel: " + tempdir + Id + ".xlsx opened" + NL + "Excel: " + tempdir + Id + ".xlsx opened" + NL + "Excel: shown" + NL, output);
    }

    [Fact]
    public void Edit_Document_opens_and_shows_the_workbook()
    {
        string file = Files.Copy("template.xlsx");
        Assert.Equal("Excel: " + file + " opened" + NL + "Excel: shown" + NL, Files.Output(() => new clsExcelEdit(Files.Db, file, "").Edit_Document()));
    }
}
