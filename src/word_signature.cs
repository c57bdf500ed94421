using Word = Microsoft.Office.Interop.Word;

namespace OnDocOffice
{
    public class word_signature
    {
        // Through Word, the left picture goes into the bookmarks whose names contain VornameNameLinks, the right one
        // into VornameNameRechts. A side whose file is "" is left alone.
        public void sign_doc(ref Word.Application word, string file_UL, string file_UR, string dokumentid)
        {
            foreach (Word.Bookmark bookmark in word.ActiveDocument.Bookmarks)
            {
                string file = bookmark.Name.Contains("VornameNameLinks") ? file_UL : bookmark.Name.Contains("VornameNameRechts") ? file_UR : "";
                if (file != "")
                {
                    bookmark.Select();
                    word.Selection.InlineShapes.AddPicture(file, false, true);
                }
            }
        }
    }

    public enum WordQRCode
    {
        TopR,
        TopL,
        BottomR,
        BottomL
    }
}
