using System;
using Model;
using OnDocOffice;
using Word = Microsoft.Office.Interop.Word;

namespace vbBarcodes
{
    public class vbarcodes
    {
        // The Word side of clsExcelEdit's barcode block: when docdata.Barcode, bookmarks named TGEDKBC... get the
        // interleaved 2 of 5 text of characters 7-22 of the document id in the barcode font, TGEDKAR... the extra text.
        public void GenerateBarcodes(ref Word.Application word, ref clsDocData docdata, string connectstring, string tempdir)
        {
            if (!docdata.Barcode)
                return;
            clsWordEdit edit = new clsWordEdit(connectstring, "", docdata.Dokumentid, "", "");
            string barcode = edit.Bar25I(docdata.Dokumentid.Substring(6, 16));
            foreach (Word.Bookmark bookmark in word.ActiveDocument.Bookmarks)
            {
                if (bookmark.Name.StartsWith("TGEDKBC", StringComparison.Ordinal))
                {
                    bookmark.Select();
                    word.Selection.Font.Name = docdata.barcode_font;
                    word.Selection.TypeText(barcode);
                }
                if (bookmark.Name.StartsWith("TGEDKAR", StringComparison.Ordinal))
                {
                    bookmark.Select();
                    word.Selection.TypeText(edit.convert_wordfelder(docdata.barcode_zusatz));
                }
            }
        }
    }
}
