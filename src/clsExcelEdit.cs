/*
 * Fills Excel templates through Office COM automation, and can also open a workbook for
 * interactive editing. Generate_Excel_in_Office writes a base64 template to a temp file and opens
 * it in a new Excel instance. It writes each document value into the cell behind the workbook name
 * matching its field name, and can add a barcode built by Bar25I. It then saves the workbook and
 * returns the file as base64. Edit_Document and Generate_Excel_in_Office both use the excel and
 * workBook fields, which Start_Application must fill before Excel is touched, so calls on one
 * instance share these references.
 */
using System;
using Helper;
using Logging;
using Model;

using Application = Microsoft.Office.Interop.Excel.Application;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Microsoft.Office.Interop.Excel;
using Marshal = System.Runtime.InteropServices.Marshal;
using System.Linq;
using Microsoft.VisualBasic;



namespace OnDocOffice
{
    public class clsExcelEdit
    {


        public Application excel;
        /// <summary>
        /// In Generate_Excel_in_Office an empty value leaves the filled workbook open and visible
        /// to the user, while any other value makes Excel quit after the file is read back.
        /// </summary>
        public string connectstring { get; set; }
        public string filename { get; set; }
        public string dokumentid { get; set; }

        public string resturi = "";
        public string apikey = "";


        public clsExcelEdit(string connectstring, string filename, string dokumentid)
        {
            this.connectstring = connectstring;
            this.filename = filename;
            this.dokumentid = dokumentid;

        }

        /// <summary>
        /// Creates a new Excel process on each call and overwrites any earlier reference in excel;
        /// the bool reports whether creation threw, and both callers ignore it.
        /// </summary>
        public bool Start_Application()
        {
            bool erg = false;
            try
            {
                excel = new Application();
                erg = true;
            }
            catch
            {
                erg = false;
            }

            return erg;

        }


        /// <summary>
        /// Holds the workbook opened by the current call; it is set back to null once the workbook
        /// is handed to the user or closed.
        /// </summary>
        Workbook workBook = null;

        public void Edit_Document()
        {
            Start_Application();
            workBook = excel.Workbooks.Open(filename);

            //Make the window visible.
            excel.Visible = true;

            IsDocumentClosed(excel, workBook);

            //Release the Excel objects.
            workBook = null;
            // Only this object's references are dropped; the visible Excel window stays open for
            // the user.
            excel = null;



        }

        public void Control_Word(string dokumentid, string filename, string application)
        {




        }

        // Is the document in this instance of Excel closed?

        static bool IsDocumentClosed(Application excelApp, Workbook workBook)

        {
            // Matches by FullName, the full path, so a workbook with the same file name in another
            // folder does not count as open.
            foreach (Workbook wb in excelApp.Workbooks)
            {
                if (wb.FullName == workBook.FullName)
                {
                    //The document is not closed yet.
                    return false;
                }
            }

            //The document is closed if this part is reached.
            return true;

        }

        public void run_macros()
        {
        }


        /// <summary>
        /// Returns true for an empty string and for any Unicode number character, not just ASCII
        /// 0-9.
        /// </summary>
        public bool IsNumeric(string value) => value.All(char.IsNumber);
      
        public string Bar25I(string BarTextIn)
        {

            string BarTextOut;
            string TmpBarTextIn;
            long i;

            BarTextOut = "";
            BarTextIn = BarTextIn.Trim();

            TmpBarTextIn = "";
            // Only numeric characters are kept, so "AB-12 34" becomes "1234".
            for (i = 1; i <= BarTextIn.Length; i++)
            {
                if (IsNumeric(BarTextIn.Substring((int)i - 1, 1)))
                {
                    TmpBarTextIn = TmpBarTextIn + BarTextIn.Substring((int)i - 1, 1);
                }
            }

            // Pairs of digits are encoded, so an odd count gets a leading zero: "12345" becomes
            // "012345".
            if (TmpBarTextIn.Length % 2 == 1)
            {
                TmpBarTextIn = 0 + TmpBarTextIn;

            }

            long BarInt;
            BarInt = 0;
            for (i = 1; i <= TmpBarTextIn.Length; i += 2)
            {
                BarInt = Convert.ToInt32(TmpBarTextIn.Substring((int)i - 1, 2));
                // Each pair 00-89 maps to character code pair+33 and 90-99 to pair+71. For
                // "012345" the pairs 01, 23 and 45 give codes 34, 56 and 78, which are '"', '8'
                // and 'N'.
                if (BarInt < 90)
                {
                    BarTextOut = BarTextOut + (char)(BarInt + 33);

                }
                else
                {
                    BarTextOut = BarTextOut + (char)(BarInt + 71);
                }
            }

            // The encoded pairs are framed by "{" and "}" plus a trailing space, so "12345" yields
            // "{\"8N} ".
            return "{" + BarTextOut + "} ";



        }

        public string convert_excel(string x)
        {

            string erg = x;
            if (erg == null)
            {
                return erg;
            }

            // Each "\r" or "\r\n" is collapsed to a single "\n". A cell therefore only ever
            // receives line-feed breaks.
            int index = erg.IndexOf('\r');

            while (index >= 0)
            {



                // The '\r' at index becomes '\n'; if a '\n' already follows, that one is removed,
                // so "a\r\nb\rc" ends as "a\nb\nc".
                erg = erg.Substring(0, index) + '\n' + erg.Substring(index + 1);
                if (index + 1 < erg.Length && erg[index + 1] == '\n')
                { erg = erg.Substring(0, index + 1) + erg.Substring(index + 2); }
                index = erg.IndexOf('\r');

            }

            return erg;
        }



        public string Generate_Excel_in_Office(ref Model.clsDocData docdata, ref Model.clsdok dok, string vorlage, string connectionstring, string tempdir, string dokumentid, string apptype, string extension, int OfficeSleep, int bookmarks_docio)
        {
            this.connectstring = connectionstring;
            // The instance keeps docdata's id, while the temp file name and the barcode use the
            // dokumentid parameter.
            this.dokumentid = docdata.Dokumentid;

            string tempdokument = tempdir + dokumentid + "." + extension;

            clsFileHelper fh = new clsFileHelper();

            // Excel cannot open base64 data directly, so the template is written to disk first and
            // this temp path is also what gets read back.
            fh.SaveBase64ToFile(vorlage, tempdokument);

            Start_Application();


            try
            {
                workBook = excel.Workbooks.Open(tempdokument);

                // Every field is tried once per sheet. Only a name on the active sheet can be
                // selected, so each cell is written in its own sheet's pass.
                foreach (Worksheet worksheet in workBook.Sheets)
                {
                    worksheet.Activate();

                    foreach (clsDocValue c in docdata.DocValues)
                    {

                        try
                        {
                            // Cursor fields only select their cell and never receive a value; a
                            // missing name is skipped quietly.
                            if (c.TMBeginn == "TGEDKCursor" || c.TMBeginn == "TGEDKCursorB" || c.FieldName == "TGEDKCursor" || c.FieldName == "TGEDKCursorB")
                            {
                                try
                                {

                                    excel.Range[workBook.Names.Item(c.FieldName).NameLocal].Select();
                                }
                                catch
                                {
                                    continue;
                                }
                                continue;
                            }
                            // Item throws for a name the workbook lacks, and Select throws for a
                            // cell off the active sheet; the empty catch below skips both cases.
                            excel.Range[workBook.Names.Item(c.FieldName).NameLocal].Select();


                            // Writing through FormulaR1C1 means a value starting with "=" is
                            // entered as a formula in R1C1 notation rather than as text.
                            excel.ActiveCell.FormulaR1C1 = convert_excel(c.Value);

                        }
                        catch
                        { }
                    }
                }

                if (docdata.Barcode)
                {
                    // The barcode encodes the 16 characters starting at offset 6 of the id; an id
                    // shorter than 22 characters throws here and goes to the outer catch.
                    string barcode = Bar25I(dokumentid.Substring(6, 16));
                    foreach (Worksheet worksheet in workBook.Sheets)
                    {
                        worksheet.Activate();
                        int j = 0;
                        // Excel's Names collection is indexed from 1, hence j runs from 1 to Count
                        // inclusive.
                        for (j = 1; j <= workBook.Names.Count; j++)
                        {
                            string namestring = workBook.Names.Item(j).NameLocal;
                            if (namestring.StartsWith("TGEDKBC", StringComparison.Ordinal))
                            {
                                try
                                {
                                    excel.Range[excel.Names.Item(namestring).NameLocal].Select();
                                }
                                catch
                                {
                                    // Only a cell on the active sheet can be selected. Names
                                    // on the other sheets are written in their own sheet's pass.
                                    continue;
                                }
                                excel.ActiveCell.FormulaR1C1 = barcode;
                                try
                                {
                                    // Only the text gets the barcode font; if setting the font
                                    // fails, the barcode text still stays in the cell.
                                    excel.Selection.Characters.Font.Name = docdata.barcode_font;
                                }
                                catch { }
                            }

                            if (namestring.StartsWith("TGEDKAR", StringComparison.Ordinal))
                            {
                                try
                                {
                                    excel.Range[excel.Names.Item(namestring).NameLocal].Select();
                                }
                                catch
                                {
                                    continue;
                                }
                                // Names starting with TGEDKAR receive the extra barcode text, with
                                // its line breaks normalized like other values.
                                excel.ActiveCell.FormulaR1C1 = convert_excel(docdata.barcode_zusatz);

                            }

                        }
                    }






                }


                workBook.Save();

                // Closing before the base64 read ensures the saved file on disk holds every
                // written value.
                workBook.Close();
                workBook = null;
            }
            catch
            {
                // A failed generation ends Excel without saving, so no hidden instance is left behind.
                workBook?.Close(false);
                excel?.Quit();
                throw;
            }
            string erg = fh.Base64FromFile(tempdokument);

            if (connectstring.Length==0)
            {
                // With no connection string the finished file is reopened in the same Excel
                // instance for the user, and dropping the reference leaves that window running.
                excel.Workbooks.Open(tempdokument);

                //Make the window visible.
                excel.Visible = true;
                excel = null;
            }
            else
            {
                excel.Quit();
            }

            

            // Logged only after a successful run; a failure rethrows from the catch above and
            // never reaches this line.
            Logging.Logging.Debug("Generierung abgeschlossen", "clsOffice", dokumentid);
            return erg;
        }
    }
}
