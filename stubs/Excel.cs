// Plain stand-in for Microsoft Excel, a host program that can't run here: the members that the library calls.
// It runs no VBA and draws nothing; it prints a line for each thing a user would see Excel do. What the code
// writes into a workbook goes into the .xlsx file on Save, through DocumentFormat.OpenXml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application() { Workbooks = new Workbooks(this); }

        public Workbooks Workbooks { get; }

        public bool Visible
        {
            set { Console.WriteLine("Excel: " + (value ? "shown" : "hidden")); }
        }

        /// <summary>
        /// The workbook opened last that is still open is taken as the active one, and with none
        /// open Last throws; in Excel, Application.Names belongs to the active workbook.
        /// </summary>
        public Names Names => Workbooks.Items.Last().Names;

        // Range[name] is the first cell of a defined name of the active workbook.
        public Ranges Range => new Ranges(this);

        public Range ActiveCell { get; internal set; }

        public Range Selection { get; internal set; }

        public void Quit()
        {
            foreach (Workbook workbook in Workbooks.Items.ToList())
                workbook.Close();
            Console.WriteLine("Excel: quit");
        }
    }

    public class Workbooks : IEnumerable
    {
        readonly Application application;
        internal readonly List<Workbook> Items = new List<Workbook>();

        internal Workbooks(Application application) { this.application = application; }

        public Workbook Open(string Filename)
        {
            var workbook = new Workbook(application, Filename);
            Items.Add(workbook);
            Console.WriteLine("Excel: " + workbook.FullName + " opened");
            return workbook;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class Workbook
    {
        readonly Application application;
        internal readonly SpreadsheetDocument Package;

        internal Workbook(Application application, string fileName)
        {
            this.application = application;
            FullName = Path.GetFullPath(fileName);
            var stream = new MemoryStream();
            using (var file = File.OpenRead(FullName))
                file.CopyTo(stream);
            Package = SpreadsheetDocument.Open(stream, true);
            ActiveSheet = Package.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>().First().Name;
        }

        internal string ActiveSheet;

        public string FullName { get; }

        public Names Names => new Names(Package.WorkbookPart.Workbook.DefinedNames?.Elements<S.DefinedName>().ToList() ?? new List<S.DefinedName>());

        public Worksheet[] Sheets => Package.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>().Select(s => new Worksheet(this, s.Name)).ToArray();

        public void Save()
        {
            using (var file = new MemoryStream())
            {
                Package.Clone(file).Dispose();
                File.WriteAllBytes(FullName, file.ToArray());
            }
        }

        // What is not saved is dropped.
        public void Close(object SaveChanges = null)
        {
            // SaveChanges is ignored, so passing true does not save, unlike Excel, which saves the
            // workbook before closing it.
            application.Workbooks.Items.Remove(this);
            Package.Dispose();
        }

        internal S.SheetData SheetData(string sheetName)
        {
            var sheet = Package.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>().First(s => s.Name.Value == sheetName);
            return ((WorksheetPart)Package.WorkbookPart.GetPartById(sheet.Id)).Worksheet.GetFirstChild<S.SheetData>();
        }
    }

    public class Worksheet
    {
        readonly Workbook workbook;
        readonly string name;

        internal Worksheet(Workbook workbook, string name) { this.workbook = workbook; this.name = name; }

        public void Activate() => workbook.ActiveSheet = name;
    }

    public class Names
    {
        readonly List<S.DefinedName> names;

        internal Names(List<S.DefinedName> names) { this.names = names; }

        public int Count => names.Count;

        // By name, or by 1-based index.
        public Name Item(object Index)
        {
            var name = Index is int i ? names[i - 1] : names.FirstOrDefault(n => n.Name.Value == (string)Index);
            return new Name(name ?? throw new ArgumentException("No name " + Index));
        }
    }

    public class Name
    {
        internal readonly S.DefinedName Defined;

        internal Name(S.DefinedName defined) { Defined = defined; }

        public string NameLocal => Defined.Name;
    }

    public class Ranges
    {
        readonly Application application;

        internal Ranges(Application application) { this.application = application; }

        public Range this[object Cell1]
        {
            get
            {
                // Only a defined name is looked up here, so a plain address such as A1 throws,
                // while Excel accepts it; a name covering several cells is cut to its first cell.
                string refersTo = application.Names.Item(Cell1).Defined.Text;
                int bang = refersTo.LastIndexOf('!');
                string sheet = refersTo.Substring(0, bang).Trim('\'').Replace("''", "'");
                string cell = refersTo.Substring(bang + 1).Replace("$", "").Split(':')[0];
                return new Range(application, sheet, cell);
            }
        }
    }

    public class Range
    {
        readonly Application application;
        readonly Workbook workbook;
        readonly string sheet, reference;

        internal Range(Application application, string sheet, string reference)
        {
            this.application = application;
            workbook = application.Workbooks.Items.Last();
            this.sheet = sheet;
            this.reference = reference;
        }

        public Characters Characters { get; } = new Characters();

        // As in Excel, only a cell on the active sheet can be selected.
        public void Select()
        {
            if (sheet != workbook.ActiveSheet)
                throw new InvalidOperationException("Select method of Range class failed");
            application.ActiveCell = application.Selection = this;
        }

        // The value goes into the cell as text.
        public object FormulaR1C1
        {
            set
            {
                // Excel would treat a string starting with = as an R1C1 formula and a number as a
                // number; here any value is stored as inline text.
                var cell = Cell();
                cell.CellFormula = null;
                cell.CellValue = null;
                cell.DataType = S.CellValues.InlineString;
                cell.InlineString = new S.InlineString(new S.Text(Convert.ToString(value)) { Space = SpaceProcessingModeValues.Preserve });
            }
        }

        // The cell, made in its place among the rows and cells when the sheet lacks it.
        S.Cell Cell()
        {
            var data = workbook.SheetData(sheet);
            uint rowIndex = uint.Parse(new string(reference.Where(char.IsDigit).ToArray()));
            var row = data.Elements<S.Row>().FirstOrDefault(r => r.RowIndex.Value >= rowIndex);
            if (row == null || row.RowIndex.Value != rowIndex)
                row = row == null ? data.AppendChild(new S.Row { RowIndex = rowIndex }) : row.InsertBeforeSelf(new S.Row { RowIndex = rowIndex });
            var cell = row.Elements<S.Cell>().FirstOrDefault(c => Column(c.CellReference) >= Column(reference));
            if (cell == null || cell.CellReference.Value != reference)
                cell = cell == null ? row.AppendChild(new S.Cell { CellReference = reference }) : cell.InsertBeforeSelf(new S.Cell { CellReference = reference });
            return cell;
        }

        static int Column(string reference) => reference.TakeWhile(char.IsLetter).Aggregate(0, (n, c) => n * 26 + char.ToUpper(c) - 'A' + 1);
    }

    public class Characters
    {
        /// <summary>
        /// Setting this font's name writes nothing into the workbook, unlike Excel, which applies
        /// the font to the cell's characters.
        /// </summary>
        public Font Font { get; } = new Font();
    }

    public class Font
    {
        public string Name { get; set; }
    }
}
