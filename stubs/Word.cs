// Plain stand-in for Microsoft Word, a host program that can't run here: the members that the library calls.
// It runs no VBA and draws nothing; it prints a line for each thing a user would see Word do. What the code
// writes into a document (pictures, text, bookmarks) goes into the file on Save, through the DocIO stand-in.
// A paragraph stands for a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdUnits { wdCharacter, wdLine, wdStory }

    public enum WdMovementType { wdMove, wdExtend }

    public enum WdProtectionType { wdAllowOnlyFormFields }

    public enum WdParagraphAlignment { wdAlignParagraphLeft, wdAlignParagraphRight }

    public enum WdViewType { wdPrintView, wdNormalView, wdOutlineView }

    public enum WdSeekView { wdSeekMainDocument, wdSeekCurrentPageHeader, wdSeekCurrentPageFooter }

    [ProgId("Word.Application")]
    public class Application
    {
        public Application() { Documents = new Documents(this); }

        public Documents Documents { get; }

        public Template NormalTemplate { get; } = new Template();

        public Window ActiveWindow { get; } = new Window();

        public Document ActiveDocument => Documents.Items.Last();

        public Selection Selection => ActiveDocument.Selection;

        public bool Visible
        {
            // This stub has only a setter, unlike Word, where Visible can also be read.
            set { Console.WriteLine("Word: " + (value ? "shown" : "hidden")); }
        }

        public void Activate() { }

        public object Run(string MacroName)
        {
            Console.WriteLine("Word: macro " + MacroName + " run");
            return null;
        }

        /// <summary>
        /// All thirty arguments are ignored and null is returned, unlike Word, which passes them to
        /// the macro and returns the macro's result.
        /// </summary>
        public object Run(string MacroName, ref object varg1, ref object varg2, ref object varg3, ref object varg4, ref object varg5,
            ref object varg6, ref object varg7, ref object varg8, ref object varg9, ref object varg10, ref object varg11, ref object varg12,
            ref object varg13, ref object varg14, ref object varg15, ref object varg16, ref object varg17, ref object varg18, ref object varg19,
            ref object varg20, ref object varg21, ref object varg22, ref object varg23, ref object varg24, ref object varg25, ref object varg26,
            ref object varg27, ref object varg28, ref object varg29, ref object varg30) => Run(MacroName);

        public void Quit(object SaveChanges, object OriginalFormat, object RouteDocument)
        {
            foreach (Document document in Documents.Items.ToList())
                document.Close(SaveChanges, OriginalFormat, RouteDocument);
            Console.WriteLine("Word: quit");
        }
    }

    public class Template
    {
        public bool Saved { get; set; }
    }

    public class Documents : IEnumerable
    {
        readonly Application application;
        internal readonly List<Document> Items = new List<Document>();

        internal Documents(Application application) { this.application = application; }

        public Document Open(string FileName)
        {
            var document = new Document(application, FileName);
            Items.Add(document);
            Console.WriteLine("Word: " + document.FullName + " opened");
            return document;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class Document
    {
        readonly Application application;
        internal readonly WordDocument Doc = new WordDocument();
        internal readonly Selection Selection;

        internal Document(Application application, string fileName)
        {
            this.application = application;
            FullName = Path.GetFullPath(fileName);
            Doc.Open(FullName, FormatType.Automatic);
            Selection = new Selection(application, Start());
        }

        public string FullName { get; }

        public Bookmarks Bookmarks => new Bookmarks(this);

        // The start of the document; other positions are not kept apart.
        public Range Range(ref object Start, ref object End) => this.Start();

        Range Start()
        {
            var paragraph = Doc.Body.Descendants<W.Paragraph>().First();
            int index = Word.Range.LineStart(paragraph);
            return new Range(this, paragraph, index, index);
        }

        /// <summary>
        /// Only prints a line in this stub; Word would then allow edits to form fields only and
        /// would apply the password, which is ignored here.
        /// </summary>
        public void Protect(WdProtectionType Type, object NoReset, object Password, ref object UseIRM, ref object EnforceStyleLock)
        {
            Console.WriteLine("Word: " + FullName + " protected (" + Type + ")");
        }

        public void Save() => Doc.Save(FullName);

        /// <summary>
        /// SaveChanges is ignored and nothing is written, unlike Word, which saves the document
        /// first when told wdSaveChanges; here only Save writes the file, so the SaveChanges that
        /// Quit passes on has no effect.
        /// </summary>
        public void Close(object SaveChanges, object OriginalFormat, object RouteDocument)
        {
            application.Documents.Items.Remove(this);
            Doc.Close();
        }
    }

    // The children [Start, End) of one paragraph.
    public class Range
    {
        internal readonly Document Document;
        internal readonly W.Paragraph Paragraph;
        internal int Start, End;

        internal Range(Document document, W.Paragraph paragraph, int start, int end)
        {
            Document = document;
            Paragraph = paragraph;
            Start = start;
            End = end;
        }

        // A selection that moves takes the font of where it lands.
        public void Select()
        {
            Document.Selection.At = new Range(Document, Paragraph, Start, End);
            Document.Selection.Font = new Font();
        }

        internal static int LineStart(W.Paragraph paragraph) => paragraph.ParagraphProperties == null ? 0 : 1;
    }

    public class Selection
    {
        readonly Application application;
        internal Range At;

        internal Selection(Application application, Range at)
        {
            this.application = application;
            At = at;
        }

        public Range Range => new Range(At.Document, At.Paragraph, At.Start, At.End);

        public Font Font { get; internal set; } = new Font();

        public ParagraphFormat ParagraphFormat => new ParagraphFormat(At.Paragraph);

        public InlineShapes InlineShapes => new InlineShapes(this);

        public HeaderFooter HeaderFooter => new HeaderFooter { IsHeader = application.ActiveWindow.ActivePane.View.SeekView == WdSeekView.wdSeekCurrentPageHeader };

        public void HomeKey(ref object Unit, ref object Extend)
        {
            if (Equals(Unit, WdUnits.wdStory))
                At = At.Document.Range(ref Unit, ref Extend);
            At.Start = Range.LineStart(At.Paragraph);
            if (!Equals(Extend, WdMovementType.wdExtend))
                At.End = At.Start;
        }

        // Deletes what is selected; bookmarks stay.
        public void Delete(ref object Unit, ref object Count)
        {
            foreach (var child in At.Paragraph.ChildElements.Skip(At.Start).Take(At.End - At.Start).ToList())
                if (!(child is W.BookmarkStart || child is W.BookmarkEnd))
                {
                    child.Remove();
                    At.End--;
                }
            At.Start = At.End;
        }

        public void TypeText(string Text)
        {
            var run = WordDocument.TextRun(Text, Font.Name == null ? null : new W.RunProperties(new W.RunFonts { Ascii = Font.Name, HighAnsi = Font.Name }));
            Insert(run);
        }

        internal void Insert(OpenXmlElement run)
        {
            At.Paragraph.InsertAt(run, At.End);
            At.Start = ++At.End;
        }
    }

    public class Font
    {
        public string Name { get; set; }
    }

    public class ParagraphFormat
    {
        readonly W.Paragraph paragraph;

        internal ParagraphFormat(W.Paragraph paragraph) { this.paragraph = paragraph; }

        public WdParagraphAlignment Alignment
        {
            set
            {
                if (paragraph.ParagraphProperties == null)
                    paragraph.PrependChild(new W.ParagraphProperties());
                paragraph.ParagraphProperties.Justification = new W.Justification { Val = value == WdParagraphAlignment.wdAlignParagraphRight ? W.JustificationValues.Right : W.JustificationValues.Left };
            }
        }
    }

    public class InlineShapes
    {
        readonly Selection selection;

        internal InlineShapes(Selection selection) { this.selection = selection; }

        /// <summary>
        /// LinkToFile and SaveWithDocument are ignored and the picture is always embedded, whereas
        /// Word can link to the file instead.
        /// </summary>
        public void AddPicture(string FileName, object LinkToFile, object SaveWithDocument)
        {
            using (var image = Image.FromFile(FileName))
                selection.Insert(selection.At.Document.Doc.PictureRun(image));
        }
    }

    public class HeaderFooter
    {
        public bool IsHeader { get; set; }
    }

    public class Bookmarks : IEnumerable
    {
        readonly Document document;

        internal Bookmarks(Document document) { this.document = document; }

        public IEnumerator GetEnumerator() => document.Doc.Bookmarks.Cast<Syncfusion.DocIO.DLS.Bookmark>().Select(b => new Bookmark(document, b)).GetEnumerator();

        public void Add(string Name, object Range)
        {
            var range = (Range)Range;
            range.Paragraph.InsertAt(new BookmarkStart(document.Doc, Name).Element, range.Start);
            range.Paragraph.InsertAt(new BookmarkEnd(document.Doc, Name).Element, range.End + 1);
        }
    }

    public class Bookmark
    {
        readonly Document document;
        readonly Syncfusion.DocIO.DLS.Bookmark bookmark;

        internal Bookmark(Document document, Syncfusion.DocIO.DLS.Bookmark bookmark)
        {
            this.document = document;
            this.bookmark = bookmark;
        }

        public string Name => bookmark.Name;

        // The selection stands just inside the bookmark's start.
        public void Select()
        {
            var start = bookmark.BookmarkStart;
            var owner = start.OwnerParagraph;
            int index = owner.Items.IndexOf(start) + 1;
            new Range(document, (W.Paragraph)owner.Element, index, index).Select();
        }
    }

    public class Window
    {
        public View View => ActivePane.View;

        public Pane ActivePane { get; } = new Pane();

        public Panes Panes => new Panes(ActivePane);
    }

    public class Panes
    {
        readonly Pane pane;

        internal Panes(Pane pane) { this.pane = pane; }

        // One pane: the window is never split.
        public Pane this[int index] => index == 1 ? pane : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class Pane
    {
        public View View { get; } = new View();

        /// <summary>
        /// Closing does nothing here, unlike Word, which closes the pane.
        /// </summary>
        public void Close() { }
    }

    public class View
    {
        public int SplitSpecial { get; set; }

        public WdViewType Type { get; set; }

        public WdSeekView SeekView { get; set; }
    }
}
