/*
 * Drives Word in two ways: through COM automation of a live Word instance held in `word`, and
 * through Syncfusion DocIO `WordDocument` objects that are edited without starting Word. The COM
 * side opens documents for the user, runs macros listed in database rows, places a header
 * bookmark, inserts pictures and signs documents. The DocIO side fills bookmarks, bookmark ranges,
 * form fields and `$$` placeholders from the `clsDocValue` entries of a `clsDocData`. Signature
 * pictures arrive as Base64 from a REST endpoint built from `resturi` and `apikey`. The COM
 * methods need `Start_Application` (or `Edit_Document`) to have set `word` first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Database;
using Helper;
using Logging;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using Model;
using Syncfusion.DocIO.DLS;
using Word = Microsoft.Office.Interop.Word;
using vbBarcodes;

namespace OnDocOffice
{
    public partial class clsWordEdit
    {
        /// <summary>
        /// The COM Word instance shared by every automation method. `Start_Application` assigns it,
        /// and `Edit_Document` sets it back to null when it finishes.
        /// </summary>
        public Word.Application word;
        /// <summary>
        /// The document the macros act on. `run_macros` binds it to Word's active document, but
        /// only when at least one macro row exists.
        /// </summary>
        Word.Document worddoc;
        public string connectstring { get; set; }
        public string filename { get; set; }
        public string dokumentid { get; set; }
        public string cursortm { get; set; }
        public string cursorfeld { get; set; }
        public bool is_protected { get; set; }

        /// <summary>
        /// This value is concatenated directly in front of "API/...", so it must already end with
        /// its own path separator.
        /// </summary>
        public string resturi = "";
        public string apikey = "";

        /// <summary>
        /// The document that `Edit_Document` opened, kept only until that method finishes.
        /// </summary>
        Word.Document doc;

        /// <summary>
        /// Only stores the values. Word is not started here.
        /// </summary>
        public clsWordEdit(string connectstring, string filename, string dokumentid, string resturi, string apikey)
        {
            this.connectstring = connectstring;
            this.filename = filename;
            this.dokumentid = dokumentid;
            this.resturi = resturi;
            this.apikey = apikey;
        }

        /// <summary>
        /// Starts a new Word process through late binding and runs the macro named Autoexec. It
        /// then marks the Normal template as saved so that Word does not ask to save it on quit. If
        /// the Autoexec call throws, `word` is already assigned but the method returns false.
        /// </summary>
        public bool Start_Application()
        {
            try
            {
                word = (Word.Application)Interaction.CreateObject("Word.Application", "");
                word.Run("Autoexec");
                word.NormalTemplate.Saved = true;
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Opens `filename` in a visible Word and optionally runs the macros stored for this
        /// document id. Word is left running for the user, and this object only drops its
        /// references at the end. The result of `Start_Application` is not checked, so a failed
        /// start surfaces as an exception from the Open call.
        /// </summary>
        public void Edit_Document(bool runmacros)
        {
            // `Word.Run` takes a long list of optional by-ref arguments. `Missing.Value` is passed
            // for each of them so the macro receives no arguments.
            object missing = System.Reflection.Missing.Value;
            Start_Application();

            doc = word.Documents.Open(filename);
            word.Visible = true;

            if (runmacros)
            {
                Logging.Logging.Debug("Makros auslesen", "Edit_Document", dokumentid);
                DB db = new DB(connectstring);
                // Single quotes in the id are doubled so that the id stays inside the SQL literal,
                // and a null id becomes an empty string. The first column of each row is taken as
                // the macro name, and the rows run in `reihenfolge` order.
                db.Get_Tabledata("Select * from ondoc_macros where dokumentid='" + (dokumentid ?? "").Replace("'", "''") + "'  order by reihenfolge", false, true);
                foreach (DataRow row in db.dsdaten.Tables[0].Rows)
                {
                    // A failing macro is logged and the loop goes on with the next one.
                    try
                    {
                        Logging.Logging.Debug("Makro ", "Edit_Document", row[0].ToString());
                        word.Run(row[0].ToString(), ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                    }
                    catch (Exception ex)
                    {
                        Logging.Logging.Debug("MakroError ", "Edit_Document", ex.Message);
                    }
                }
            }
            // The return value is discarded, so this call only checks the document and does not
            // wait for it to close.
            IsDocumentClosed(word, doc);
            doc = null;
            word = null;
        }

        public void Control_Word(string dokumentid, string filename, string application)
        {

        }

        /// <summary>
        /// Returns false while any open Word document has the same FullName as `doc`. If no
        /// document matches, or any COM access throws, the document counts as closed.
        /// </summary>
        static bool IsDocumentClosed(Word.Application wordApp, Word.Document doc)
        {
            try
            {
                foreach (Word.Document aDoc in wordApp.Documents)
                {
                    if (aDoc.FullName == doc.FullName)
                        return false;
                }

                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Needs `word` to be running with an active document. Macros for the template number are
        /// read in ascending `reihenfolge` and run one by one. The name "DokumentSchuetzen" gets
        /// special handling: the document is protected first, and then the macro of that name is
        /// still run.
        /// </summary>
        public void run_macros(ref clsDocData docdata, string connectionstring)
        {
            object missing = System.Reflection.Missing.Value;
            DB db = new DB(connectionstring);
            // VorlageNr is inserted into the query unquoted, as a number.
            db.Get_Tabledata("select * from view_idv_makros where office_vorlagenr=" + docdata.VorlageNr.ToString() + " order by reihenfolge asc", false, true);

            // Word is shown, activated and bound to `worddoc` only when there is something to run.
            // With zero rows the loop below does nothing.
            if (db.dsdaten.Tables[0].Rows.Count > 0)
            {
                word.Visible = true;
                word.Activate();
                worddoc = word.ActiveDocument;

            }


            foreach (DataRow row in db.dsdaten.Tables[0].Rows)
            {
                try
                {
                    if (row[0].ToString() == "DokumentSchuetzen")
                    {
                        // Selects the empty range 0–0, which puts the cursor at the very start of
                        // the document before protecting it.
                        object start = 0;
                        object end = 0;
                        worddoc.Range(ref start, ref end).Select();
                        // Protects the document so that only form fields can be edited. The second
                        // argument (NoReset) is true, so the form field contents are kept.
                        worddoc.Protect(Word.WdProtectionType.wdAllowOnlyFormFields, true, "PROTECTION_PASSWORD", ref missing, ref missing);
                    }
                    try
                    {
                        word.Run(row[0].ToString(), ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

                    }
                    catch (Exception ex)
                    {
                        // A macro failure is logged at debug level only, and the loop continues.
                        Logging.Logging.Debug("MakroError ", "run_macros", ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when the selection or protection step throws. The failure is
                    // logged as an error under this document id, and the next row is still
                    // processed.
                    Logging.Logging.Error("DokumentSchuetzen: " + ex.Message, "run_macros", dokumentid);
                }
            }
            return;
        }

        /// <summary>
        /// Only the modes Word2010 and Word2013 get the property assigned, each to the value that
        /// was just read. Every other mode is left as it is.
        /// </summary>
        public void Word_Compatibility_Mode(ref WordDocument wd)
        {
            switch (wd.Settings.CompatibilityMode)

            {
                case CompatibilityMode.Word2010:
                    wd.Settings.CompatibilityMode = CompatibilityMode.Word2010;
                    break;
                case CompatibilityMode.Word2013:
                    wd.Settings.CompatibilityMode = CompatibilityMode.Word2013;
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// `file` is the document as Base64 text. For every value, `used` is reset to 0 and set to
        /// 1 when any bookmark name equals `TMBeginn` exactly (a case-sensitive comparison). The
        /// inner loop stops at the first match.
        /// </summary>
        void get_bookmarks(string file, ref clsDocData ddata)
        {
            WordDocument document;

            document = new WordDocument(new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(file)), Syncfusion.DocIO.FormatType.Automatic);

            BookmarkCollection bookmarks = document.Bookmarks;

            foreach (clsDocValue dv in ddata.DocValues)
            {
                dv.used = 0;
                foreach (Bookmark bookmark in bookmarks)
                {

                    if (bookmark.Name == dv.TMBeginn.ToString())
                    {
                        dv.used = 1;
                        break;
                    }
                }


            }
            document.Close();
            return;
        }

        /// <summary>
        /// Decodes the Base64 document and remembers the format DocIO detected on loading. It
        /// passes the document through `Word_Compatibility_Mode` and saves it in that same format,
        /// so a .doc stays a .doc. The result comes back as Base64.
        /// </summary>
        string set_cmode(string file)
        {
            WordDocument document;

            document = new WordDocument(new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(file)), Syncfusion.DocIO.FormatType.Automatic);
            var formType = document.ActualFormatType;
            Word_Compatibility_Mode(ref document);

            MemoryStream memoryStream = new MemoryStream();
            document.Save(memoryStream, formType);
            document.Close();
            document.Dispose();

            return Convert.ToBase64String(memoryStream.ToArray());
        }

        public string convert_wordfelder(string x)
        {
            string output = x;
            // Every CR, or CR followed by LF, becomes one vertical tab, which Word treats as a
            // manual line break. For example "a\r\nb" gives "a\vb".
            int loc = Strings.InStr(output, Conversions.ToString('\r'), CompareMethod.Binary);
            while (loc > 0)
            {
                // `loc` is 1-based, so `Left(loc - 1)` keeps the text before the CR and `Right(Len
                // - loc)` keeps the text after it. Trace for "a\r\nb": loc = 2, which gives "a" +
                // "\v" + "\nb".
                output = Strings.Left(output, loc - 1) + "\v" + Strings.Right(output, Strings.Len(output) - loc);
                // If the character right after the new "\v" is LF, it is cut out. In the trace,
                // Left(2) = "a\v" plus Right(4 - 2 - 1) = "b" gives "a\vb". An LF with no CR
                // before it is left alone, and input with no CR comes back unchanged.
                if (Strings.Mid(output, loc + 1, 1) == Conversions.ToString('\n'))
                {
                    output = Strings.Left(output, loc) + Strings.Right(output, Strings.Len(output) - loc - 1);
                }
                // The search starts again from the beginning of the string. This ends because
                // every pass removes one CR.
                loc = Strings.InStr(output, Conversions.ToString('\r'), CompareMethod.Binary);
            }



            return output;
        }



        /// <summary>
        /// Moves to the start of the document and opens the current page header. It adds a bookmark
        /// named "Kopfzeile" at the selection there, then returns to the main text.
        /// </summary>
        void Kopfzeile_generieren()
        {

            Logging.Logging.Debug("Kopfzeile", "OnDoc", dokumentid);

            // `wdStory` together with a missing Extend argument moves the cursor to the start of
            // the document without selecting anything.
            object unit = Word.WdUnits.wdStory;
            object extended = Type.Missing;

            word.Selection.HomeKey(ref unit, ref extended);

            // In a split window the second pane is closed first, so that the header view below
            // applies to the single remaining pane.
            if (word.ActiveWindow.View.SplitSpecial != 0)
                word.ActiveWindow.Panes[2].Close();

            // Header and footer seeking only works in print layout, so normal and outline views
            // are switched to print view first.
            if (word.ActiveWindow.ActivePane.View.Type == Word.WdViewType.wdNormalView || word.ActiveWindow.ActivePane.View.Type == Word.WdViewType.wdOutlineView)
            {
                word.ActiveWindow.ActivePane.View.Type = Word.WdViewType.wdPrintView;
            }

            word.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageHeader;
            set_headerbookmark();

            word.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekMainDocument;


        }

        void set_headerbookmark()
        {
            word.ActiveDocument.Bookmarks.Add("Kopfzeile", word.Selection.Range);
        }

        /// <summary>
        /// Uses the same pane and view preparation as `Kopfzeile_generieren`. It first seeks the
        /// current page header and then checks IsHeader: when true it moves to the footer,
        /// otherwise it seeks the header again.
        /// </summary>
        void HeaderFooterAnzeigen()
        {
            if (word.ActiveWindow.View.SplitSpecial != 0)
                word.ActiveWindow.Panes[2].Close();

            if (word.ActiveWindow.ActivePane.View.Type == Word.WdViewType.wdNormalView || word.ActiveWindow.ActivePane.View.Type == Word.WdViewType.wdOutlineView)
            {
                word.ActiveWindow.ActivePane.View.Type = Word.WdViewType.wdPrintView;
            }

            word.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageHeader;

            if (word.Selection.HeaderFooter.IsHeader)
            {
                word.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageFooter;

            }
            else
            {
                word.ActiveWindow.ActivePane.View.SeekView = Word.WdSeekView.wdSeekCurrentPageHeader;


            }
        }

        /// <summary>
        /// `ausrichtung` is fixed to TopR, so only the first case runs. That case right-aligns the
        /// paragraph and selects from the cursor back to the start of the line. It deletes that
        /// selection and then inserts the image file as an inline picture saved inside the
        /// document. Every error is swallowed.
        /// </summary>
        public void Insert_Datamatrix(string filename)
        {
            try
            {
                WordQRCode ausrichtung = WordQRCode.TopR;
                switch (ausrichtung)
                {
                    case WordQRCode.TopR:
                        word.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphRight;

                        // These variables are declared in the first case, but the switch block
                        // shares one scope, so the later cases assign them without declaring them
                        // again.
                        object unit;
                        object extended;
                        unit = Microsoft.Office.Interop.Word.WdUnits.wdLine;
                        extended = Microsoft.Office.Interop.Word.WdMovementType.wdExtend;
                        // `wdExtend` makes HomeKey select from the cursor to the start of the line
                        // instead of only moving there.
                        word.Selection.HomeKey(ref unit, ref extended);
                        unit = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                        extended = 1;
                        // On a non-empty selection, Delete with a count of 1 removes the whole
                        // selection.
                        word.Selection.Delete(ref unit, ref extended);

                        word.Selection.InlineShapes.AddPicture(filename, false, true);
                        break;
                    case WordQRCode.TopL:
                        word.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphLeft;

                        unit = Microsoft.Office.Interop.Word.WdUnits.wdLine;
                        extended = Microsoft.Office.Interop.Word.WdMovementType.wdExtend;
                        word.Selection.HomeKey(ref unit, ref extended);
                        unit = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                        extended = 1;
                        word.Selection.Delete(ref unit, ref extended);

                        word.Selection.InlineShapes.AddPicture(filename, false, true);
                        break;
                    case WordQRCode.BottomR:
                        word.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphLeft;

                        unit = Microsoft.Office.Interop.Word.WdUnits.wdLine;
                        extended = Microsoft.Office.Interop.Word.WdMovementType.wdExtend;
                        word.Selection.HomeKey(ref unit, ref extended);
                        unit = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                        extended = 1;
                        word.Selection.Delete(ref unit, ref extended);

                        word.Selection.InlineShapes.AddPicture(filename, false, true);
                        break;
                    case WordQRCode.BottomL:
                        word.Selection.ParagraphFormat.Alignment = Word.WdParagraphAlignment.wdAlignParagraphLeft;

                        unit = Microsoft.Office.Interop.Word.WdUnits.wdLine;
                        extended = Microsoft.Office.Interop.Word.WdMovementType.wdExtend;
                        word.Selection.HomeKey(ref unit, ref extended);
                        unit = Microsoft.Office.Interop.Word.WdUnits.wdCharacter;
                        extended = 1;
                        word.Selection.Delete(ref unit, ref extended);

                        word.Selection.InlineShapes.AddPicture(filename, false, true);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scales the image so that it fits inside `size` while keeping its aspect ratio, and
        /// returns a new bitmap that the caller owns.
        /// </summary>
        private System.Drawing.Image ResizeImage(System.Drawing.Image imgToResize, Size size)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);

            // The smaller ratio wins so that both sides fit. Example: a 400×200 image into 100×100
            // gives W = 0.25 and H = 0.5, so 0.25 is used and the result is 100×50.
            nPercent = Math.Min(nPercentW, nPercentH);

            // The casts truncate. A result of 0 would make the Bitmap constructor throw an
            // ArgumentException.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            System.Drawing.Bitmap b = new System.Drawing.Bitmap(destWidth, destHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();

            return b;
        }




        /// <summary>
        /// Hands the running Word instance, the document data, the connection string and the temp
        /// folder to `vbarcodes`, and logs the start and the end. `word` must already be set.
        /// </summary>
        void Generate_Barcodes(ref clsDocData docdata, string tempdir)
        {
            Logging.Logging.Debug("Barcode genererien start", "OnDoc clsOffice", dokumentid);
            vbarcodes bc = new vbarcodes();

            bc.GenerateBarcodes(ref word, ref docdata, connectstring, tempdir);
            Logging.Logging.Debug("Barcode genererien Ende", "OnDoc clsOffice", dokumentid);
        }

        public bool IsNumeric(string value)
        {

            // `char.IsNumber` accepts every Unicode numeric character, not only 0–9. An empty
            // string returns true, because All over no characters is true.
            return value.All(char.IsNumber);

        }
        public string Bar25I(string BarTextIn)
        {
            //string function for making 2 of 5 Interleaved barcodes
            //accepts only numerics.  If alphas or other detected, they are ignored.
            //barcode length will always be an even number of digits...
            //call with a numeric string

            //string: Bar25I = bar coded string


            string BarCodeString = "";
            string BarTextTemp = "";
            long DecimalValue = 0;

            BarCodeString = "";

            // remove unneeded trailing blanks
            BarTextIn = BarTextIn.Trim();

            // Remove unneeded chars
            BarTextTemp = "";
            // `i` runs 1-based, so `Substring(i - 1, 1)` takes the i-th character. Every character
            // that does not pass `IsNumeric` is dropped.
            for (int i = 1; i <= BarTextIn.Length; i++)
            {
                if (IsNumeric(BarTextIn.Substring(i - 1, 1)))
                {
                    BarTextTemp = BarTextTemp + BarTextIn.Substring(i - 1, 1);
                }

            }

            // pad if odd
            if (BarTextTemp.Length % 2 == 1)
            {
                BarTextTemp = "0" + BarTextTemp;
            }


            // conversion to Interleaved 2of5 Font native code


            for (int i = 1; i <= BarTextTemp.Length; i += 2)
            {

                // Each pair of digits becomes one value from 0 to 99, which is then mapped to one
                // font character.
                DecimalValue = Convert.ToInt32(BarTextTemp.Substring(i - 1, 2));
                // Values 0–89 map to characters 33–122, and 90–99 map to 161–170. Example: "12345"
                // is padded to "012345". The pairs 01, 23 and 45 give 34, 56 and 78, which are
                // '"', '8' and 'N'.
                if (DecimalValue < 90)
                {
                    BarCodeString = BarCodeString + Convert.ToChar(DecimalValue + 33);
                }
                else
                {
                    BarCodeString = BarCodeString + Convert.ToChar(DecimalValue + 71);
                }
            }


            // The encoded characters are wrapped in "{" and "}" and followed by a space.
            return "{" + BarCodeString + "} ";
        }

        /// <summary>
        /// Fetches the signature picture for the number in `input` with a bearer-authenticated GET
        /// request. The body is returned as raw text, and callers read it as a JSON-encoded Base64
        /// string.
        /// </summary>
        public string get_unterschrift(string input)
        {
            string url = resturi + "API/GetUnterschriftAsBase64ByMitarbeiternr?MaNr=" + input;

            var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers["Authorization"] = "Bearer " + apikey;

            try
            {
                using (var response = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    // `GetResponse` throws a WebException for error status codes, so those cases
                    // end in the catch. This branch only sees non-200 success or redirect codes,
                    // which are logged.
                    if (response.StatusCode == HttpStatusCode.OK)
                        return new StreamReader(response.GetResponseStream()).ReadToEnd();
                    else
                    {
                        Logging.Logging.Error(url + ": " + response.StatusCode + " / " + response.StatusDescription, "Clinet - DokList GetDocument", "");
                        return "";
                    }

                }
            }
            catch
            {
                // Any failure, including network errors and error statuses, gives an empty string.
                return "";
            }


        }


        /// <summary>
        /// Ersetzt den Text eines WordDokuments durch einen anderen Text
        /// </summary>
        /// <param name="wordDocument">Das WordDokument</param>
        /// <param name="TextToReplace">Text der ersetzt werden soll</param>
        /// <param name="NewText">Neuer Text</param>
        public void Replace_Text(ref WordDocument wordDocument, string TextToReplace, string NewText)
        {
            //Text in dem Word Dokument ersetzen
            wordDocument.Replace(TextToReplace, NewText, true, true);
        }

        /// <summary>
        /// Replaces everything between the end of `bookmark1` and the start of `bookmark2`, while
        /// both bookmarks stay in place. It does this by wrapping that span in a temporary
        /// bookmark, replacing that bookmark's content and removing it again. If either bookmark is
        /// missing, FindByName gives null and the next line throws.
        /// </summary>
        public void ReplaceBookmarkContent(ref WordDocument document, string bookmark1, string bookmark2, string replacementContent)
        {
            string tempBookmarkName = "tempBookmark";

            // lade zunächst das bookmark1 mitsamt seiner bookmarkEnd-Instanz, sowie den owner-paragraph
            Bookmark startBookmark = document.Bookmarks.FindByName(bookmark1);
            // The position is taken from the paragraph that holds the end marker of the first
            // bookmark, so the new range begins after that bookmark, not inside it.
            WParagraph startOwnerParagraph = startBookmark.BookmarkEnd.OwnerParagraph;
            //get the bookmarkEnd position in the start paragraph
            int startPosition = startOwnerParagraph.Items.IndexOf(startBookmark.BookmarkEnd);

            // erzeuge ein BookMarkStart-Element für ein zu erstellendes BookMark mit namen "tempBookMark"
            BookmarkStart newBookmarkStart = new BookmarkStart(document, tempBookmarkName);

            // setze direkt hinter dieses eben geladenen bookmarkStart-Element (die bookmarkEnd instanz im owner-paragraph) den bookmarkStart der eben erstellten BookMarkStart-Instanz
            startOwnerParagraph.ChildEntities.Insert(startPosition + 1, newBookmarkStart);

            // usw:
            Bookmark endBookmark = document.Bookmarks.FindByName(bookmark2);
            // For the second bookmark its start marker is used, and the temporary end is inserted
            // before it, so the range stops in front of that bookmark.
            WParagraph endOwnerParagraph = endBookmark.BookmarkStart.OwnerParagraph;

            startPosition = endOwnerParagraph.Items.IndexOf(endBookmark.BookmarkStart);

            BookmarkEnd newBookmarkEnd = new BookmarkEnd(document, tempBookmarkName);
            endOwnerParagraph.ChildEntities.Insert(startPosition, newBookmarkEnd);


            // von den aktuellen bookmarks zum neuerstellten bookmark:
            BookmarksNavigator bookmarksNavigator = new BookmarksNavigator(document);
            // Moves the navigator to the temporary bookmark that now spans the text between the
            // two bookmarks.
            bookmarksNavigator.MoveToBookmark(tempBookmarkName);

            // dort bookmarkContent ersetzen:
            bookmarksNavigator.ReplaceBookmarkContent(replacementContent, true);


            // und zum Abschluss das temporäre bookmark löschen:
            Bookmark tempBookmarkInstance = document.Bookmarks.FindByName(tempBookmarkName);
            // Removing the bookmark removes only its markers. The replacement text stays in the
            // document.
            document.Bookmarks.Remove(tempBookmarkInstance);
        }

        /// <summary>
        /// Opens the file at `filename` with DocIO, writes every `clsDocValue` into the document
        /// and saves the result over the same file. Depending on the entry, a value goes into a
        /// single bookmark, a range between two bookmarks, a form field or a `$$` text placeholder.
        /// Signature bookmarks can receive a picture block instead of plain text.
        /// </summary>
        public void Fill_Bookmarks_from_Word(string filename, clsDocData docdata, string img_UL = "", string img_UR = "")

        {
            // The stream is opened with read access and then closed at once. A missing or
            // unopenable file therefore throws here, before DocIO touches it.
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
            }

            WordDocument document;
            document = new WordDocument();
            document.Open(filename, Syncfusion.DocIO.FormatType.Automatic);
            Word_Compatibility_Mode(ref document);

            foreach (clsDocValue dv in docdata.DocValues)
            {
                Logging.Logging.Debug("Fill_Bookmarks_from_Word " + dv.TMBeginn.ToString(), "OfficeLib", "");
                // When the flag is the string "True", the name and function values for both
                // signatures are blanked. This happens on every pass of the outer loop, so they
                // are already empty before their own entries are processed. Note that
                // "FunktionRechts" also matches names such as "TGEDKFunktionRechts".
                if (docdata.Form_ohne_Unterschrift == "True")
                {
                    foreach (clsDocValue dv2 in docdata.DocValues)
                    {
                        if (dv2.TMBeginn.ToString().Contains("VornameNameLinks"))
                        {
                            dv2.Value = "";

                        }
                        if (dv2.TMBeginn.ToString().Contains("VornameNameRechts"))
                        {
                            dv2.Value = "";

                        }

                        if (dv2.TMBeginn.ToString().Contains("TGEDKFunktionLinks"))
                        {
                            dv2.Value = "";

                        }

                        if (dv2.TMBeginn.ToString().Contains("FunktionRechts"))
                        {
                            dv2.Value = "";

                        }

                    }
                }
                // This is the single-bookmark case: a start bookmark is given and no end bookmark.
                if ((dv.TMBeginn.ToString() != "") && (dv.TMEnd.ToString() == ""))
                {

                    BookmarksNavigator bnavigator;
                    try
                    {

                        bnavigator = new BookmarksNavigator(document);


                        WParagraph para;
                        bool faksimile_eingefuegt = false;

                        // For a name bookmark in facsimile mode, a new paragraph is built. It
                        // holds a line break, the signature picture, a line break, the name, and
                        // then a line break with the function text. The paragraph is inserted at
                        // the bookmark instead of replacing its text.
                        if ((dv.TMBeginn.ToString().Contains("VornameNameLinks")) || (dv.TMBeginn.ToString().Contains("VornameNameRechts")))
                        {
                            if (docdata.As_Faksimile == "True")
                            {
                                Logging.Logging.Debug(dv.TMBeginn.ToString() + " / " + dv.Value.ToString(), "clsOffice", "");

                                string fktn_L = "";
                                string fktn_R = "";

                                // Collects the function texts for both sides from the other
                                // values. If several entries match, the last one wins.
                                foreach (clsDocValue dv2 in docdata.DocValues)
                                {

                                    if (dv2.TMBeginn.ToString().Contains("FunktionLinks"))
                                    {
                                        fktn_L = dv2.Value.ToString();
                                    }
                                    if (dv2.TMBeginn.ToString().Contains("FunktionRecht"))
                                    {
                                        fktn_R = dv2.Value.ToString();
                                    }

                                }
                                bnavigator.MoveToBookmark(dv.TMBeginn.ToString());
                                para = new WParagraph(document);
                                para.AppendBreak(BreakType.LineBreak);

                                if (dv.TMBeginn.ToString().Contains("VornameNameLinks"))
                                {
                                    string ul = "";
                                    // A picture passed in as a parameter is used first. Only when
                                    // none is given is the signature fetched over REST, using the
                                    // employee number for that side.
                                    if (img_UL != "")
                                    {
                                        ul = img_UL.ToString();
                                    }
                                    else
                                        ul = JsonConvert.DeserializeObject<string>(get_unterschrift(docdata.Unterschrift_Links));


                                    // When no picture is available, the paragraph still gets the
                                    // name and function lines, just without an image.
                                    if (!string.IsNullOrEmpty(ul))
                                    {
                                        MemoryStream memory_stream = new MemoryStream(Convert.FromBase64String(ul));
                                        System.Drawing.Image image = System.Drawing.Image.FromStream(memory_stream);
                                        para.AppendPicture(image);

                                        memory_stream.Dispose();
                                        image.Dispose();

                                    }
                                }
                                else //rechts
                                {
                                    string ur = "";
                                    if (img_UR != "")
                                    { ur = img_UR; }
                                    else
                                    { ur = JsonConvert.DeserializeObject<string>(get_unterschrift(docdata.Unterschrift_Rechts)); }


                                    if (!string.IsNullOrEmpty(ur))
                                    {
                                        MemoryStream memory_stream = new MemoryStream(Helper.EncodeExtensions.DecodeBase642ByteArray(ur));
                                        System.Drawing.Image image = System.Drawing.Image.FromStream(memory_stream);
                                        para.AppendPicture(image);
                                        memory_stream.Dispose();



                                        image.Dispose();

                                    }

                                }

                                para.AppendBreak(BreakType.LineBreak);
                                para.AppendText(dv.Value.ToString());
                                if (dv.TMBeginn.ToString().Contains("VornameNameLinks"))
                                {
                                    para.AppendBreak(BreakType.LineBreak);
                                    para.AppendText(fktn_L);
                                }
                                else
                                {
                                    para.AppendBreak(BreakType.LineBreak);
                                    para.AppendText(fktn_R);
                                }
                                bnavigator.InsertParagraph(para);

                                faksimile_eingefuegt = true;
                            }

                        }

                        // The normal replacement is skipped when a signature block was inserted.
                        // It is also skipped for function bookmarks in facsimile mode, because
                        // their text is already part of that block.
                        if (faksimile_eingefuegt || ((docdata.As_Faksimile == "True") && ((dv.TMBeginn.ToString().Contains("FunktionLinks")) || (dv.TMBeginn.ToString().Contains("FunktionRechts"))))) { }
                        else
                        {
                            if (document.Bookmarks.FindByName(dv.TMBeginn.ToString()) != null)
                            {
                                // The two flags move the navigator to the bookmark start, and the
                                // content is then replaced with formatting kept. Bookmarks that do
                                // not exist are left untouched.
                                bnavigator.MoveToBookmark(dv.TMBeginn.ToString(), true, false);
                                bnavigator.ReplaceBookmarkContent(dv.Value.ToString(), true);
                            }
                        }
                    }
                    catch
                    {

                    }


                }



                // When both a start and an end bookmark are given, the text between them is
                // replaced. A failure only skips this value.
                if ((dv.TMBeginn.ToString() != "") && (dv.TMEnd.ToString() != ""))
                {

                    try
                    {
                        ReplaceBookmarkContent(ref document, dv.TMBeginn.ToString(), dv.TMEnd.ToString(), dv.Value.ToString());
                    }


                    catch
                    {
                    }
                }

                if (dv.FieldName.ToString() != "")
                {
                    // Names starting with "$$" are also replaced as plain text wherever they
                    // appear in the document, in addition to the form field search below.
                    if (dv.FieldName.ToString().StartsWith("$$"))
                    {
                        Replace_Text(ref document, dv.FieldName.ToString(), dv.Value.ToString());
                    }
                    try
                    {
                        // Each text body of every section is searched for a form field whose name
                        // matches exactly. The `break` stops at the first match, so at most one
                        // field per text body is set.
                        foreach (WSection section in document.Sections)
                        {
                            foreach (WTextBody tBody in section.ChildEntities)
                            {
                                foreach (WFormField ffield in tBody.FormFields)
                                {
                                    if (ffield.Name == dv.FieldName.ToString())
                                    {
                                        ffield.Text = dv.Value.ToString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

            }


            // Overwrites the input file with the filled document.
            document.Save(filename);
            document.Dispose();
            document = null;




        }

        /// <summary>
        /// Signs the stored document of `dokumentid` in Word and writes the signed file back to the
        /// database. Only Word file types are processed, and any other type returns true without a
        /// change. A side whose signature number is "-1" gets no picture. Exceptions propagate, but
        /// only after the cleanup in the finally block has run.
        /// </summary>
        public bool insert_signature(string dokumentid, string unterschriftlinks, string unterschriftrechts, string tempdir)
        {

            DB db = new DB(connectstring);
            System.Data.DataTable dt = new DataTable();
            System.Data.DataTable dt2 = new DataTable();

            string filetype = "";
            // Column 0 of the first row holds the document as Base64, and the "nr" column holds
            // the template number.
            dt = db.Get_Vorlage_By_DokumentID(dokumentid, true, tempdir, true);
            db.dsdaten.Tables.Clear();



            // Only the first template row is used. The file type from the first row of dt2
            // decides whether the document is signed at all.
            dt2 = db.Get_ApplicationType_from_Vorlage(Convert.ToInt32(dt.Rows[0]["nr"].ToString()));

            filetype = dt2.Rows[0][0].ToString();

            string filt = filetype.ToUpper();

            // The file type is upper-cased first, so "docx" and "DOCX" are handled the same way.
            switch (filt)
            {
                case "DOCX":
                case "DOCM":
                case "DOC":
                case "DOT":
                case "WORD":
                case "DOTM":

                    string filename = "";

                    // `tempdir` is concatenated directly with the id, so it must end with a
                    // separator.
                    filename = tempdir + dokumentid + ".sig";

                    clsFileHelper fh = new clsFileHelper();
                    fh.SaveBase64ToFile(dt.Rows[0][0].ToString(), filename);

                    // Each call starts its own Word instance, which is quit in the finally block.
                    Start_Application();

                    string file_UL = "";
                    string file_UR = "";
                    try
                    {
                        word.Documents.Open(filename);
                        if (unterschriftlinks != "-1")
                        {
                            // The REST body is a JSON string, and deserializing it gives the
                            // Base64 picture, which is then written as a PNG file.
                            unterschriftlinks = JsonConvert.DeserializeObject<string>(get_unterschrift(unterschriftlinks));
                            file_UL = tempdir + dokumentid + "UL.png";
                            fh.SaveBase64ToFile(unterschriftlinks, file_UL);
                        }

                        if (unterschriftrechts != "-1")
                        {
                            unterschriftrechts = JsonConvert.DeserializeObject<string>(get_unterschrift(unterschriftrechts));

                            file_UR = tempdir + dokumentid + "UR.png";
                            fh.SaveBase64ToFile(unterschriftrechts, file_UR);
                        }



                        word_signature ws = new word_signature();
                        // `sign_doc` gets the Word instance with the opened document, plus the
                        // picture paths. A skipped side passes an empty path.
                        ws.sign_doc(ref word, file_UL, file_UR, dokumentid);

                        word.ActiveDocument.Save();

                        word.ActiveDocument.Close(Type.Missing, Type.Missing, Type.Missing);

                        // The file is stored to the database only after Word has saved and closed
                        // it.
                        db.Save_To_DB(dokumentid, filename, "", 0);
                    }
                    finally
                    {
                        // Word is ended and the signature pictures and the temp file are deleted also when a
                        // step fails.
                        if (System.IO.File.Exists(file_UL))
                        {
                            System.IO.File.Delete(tempdir + dokumentid + "UL.png");
                        }
                        // For a skipped side the path is "", and File.Exists returns false for it,
                        // so nothing is deleted.
                        if (System.IO.File.Exists(file_UR))
                        {
                            System.IO.File.Delete(tempdir + dokumentid + "UR.png");
                        }
                        // Quits Word without saving, so nothing still open in that instance is
                        // written.
                        word.Quit(false, Type.Missing, Type.Missing);
                        File.Delete(filename);
                    }
                    return true;
                default:
                    return true;

            }
        }
    }
}
