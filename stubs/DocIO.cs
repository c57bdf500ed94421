// Stand-in for Syncfusion DocIO, which is not served here: the members that the library calls, doing the work
// on .docx files with DocumentFormat.OpenXml. A document is treated as one section.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType { Automatic, Docx, Docm, Dotx, Dotm }
}

namespace Syncfusion.DocIO.DLS
{
    using Syncfusion.DocIO;

    // The values are those that w:compatSetting's compatibilityMode holds; a file may hold others besides.
    public enum CompatibilityMode { Word2003 = 11, Word2007 = 12, Word2010 = 14, Word2013 = 15 }

    public enum BreakType { LineBreak }

    public interface IEntity { }

    public interface IWordDocument { }

    public class WordDocument : IWordDocument, IDisposable
    {
        MemoryStream stream;
        internal WordprocessingDocument Package;
        internal W.Body Body => Package.MainDocumentPart.Document.Body;

        /// <summary>
        /// No package is loaded, so Package stays null and every member that reaches Body throws;
        /// DocIO's parameterless constructor gives an empty document instead.
        /// </summary>
        public WordDocument() { }

        public WordDocument(Stream stream, FormatType type) { Load(stream); }

        public void Open(string path, FormatType type)
        {
            using (var file = File.OpenRead(path))
                Load(file);
        }

        /// <summary>
        /// The FormatType arguments of Open and of the stream constructor are not used, and only an
        /// Open XML package loads here, while DocIO also reads formats such as binary .doc and RTF.
        /// </summary>
        void Load(Stream source)
        {
            stream = new MemoryStream();
            source.CopyTo(stream);
            Package = WordprocessingDocument.Open(stream, true);
        }

        public FormatType ActualFormatType
        {
            get
            {
                switch (Package.DocumentType)
                {
                    case WordprocessingDocumentType.MacroEnabledDocument: return FormatType.Docm;
                    case WordprocessingDocumentType.Template: return FormatType.Dotx;
                    case WordprocessingDocumentType.MacroEnabledTemplate: return FormatType.Dotm;
                    default: return FormatType.Docx;
                }
            }
        }

        public WordDocumentSettings Settings => new WordDocumentSettings(this);

        public BookmarkCollection Bookmarks => new BookmarkCollection(this);

        public WSection[] Sections => new[] { new WSection(Body) };

        // The document is written in the format it was loaded in.
        public void Save(Stream target, FormatType type)
        {
            // The type argument is ignored, unlike DocIO, which writes the format it is given;
            // asking for Dotx after loading a .docx still writes a .docx.
            Package.Clone(target).Dispose();
        }

        public void Save(string path)
        {
            using (var file = new MemoryStream())
            {
                Save(file, FormatType.Automatic);
                File.WriteAllBytes(path, file.ToArray());
            }
        }

        public void Close()
        {
            Package?.Dispose();
            Package = null;
        }

        public void Dispose() => Close();

        // Replaces each occurrence in the body's paragraphs, also where it spans several runs, and gives their count.
        public int Replace(string given, string replace, bool caseSensitive, bool wholeWord)
        {
            string pattern = wholeWord ? @"(?<!\w)" + Regex.Escape(given) + @"(?!\w)" : Regex.Escape(given);
            var regex = new Regex(pattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            int count = 0;
            foreach (var paragraph in Body.Descendants<W.Paragraph>())
            {
                var texts = paragraph.Descendants<W.Text>().ToList();
                for (var match = regex.Match(string.Concat(texts.Select(t => t.Text))); match.Success;
                     match = regex.Match(string.Concat(texts.Select(t => t.Text)), match.Index + replace.Length))
                {
                    count++;
                    int position = 0;
                    bool first = true;
                    foreach (var text in texts)
                    {
                        int length = text.Text.Length;
                        int from = Math.Max(match.Index - position, 0), to = Math.Min(match.Index + match.Length - position, length);
                        if (from < to)
                        {
                            text.Text = text.Text.Substring(0, from) + (first ? replace : "") + text.Text.Substring(to);
                            text.Space = SpaceProcessingModeValues.Preserve;
                            first = false;
                        }
                        position += length;
                    }
                }
            }
            return count;
        }

        // A run of text in which line breaks ("\v" among them) become Word line breaks.
        internal static W.Run TextRun(string text, OpenXmlElement format)
        {
            var run = new W.Run();
            if (format != null)
                run.Append(format.CloneNode(true));
            string[] lines = Regex.Split(text ?? "", "\r\n|[\r\n\v]");
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    run.Append(new W.Break());
                run.Append(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            return run;
        }

        // A run holding the image as an inline PNG picture at 96 dpi.
        internal W.Run PictureRun(Image image)
        {
            var main = Package.MainDocumentPart;
            var part = main.AddImagePart(ImagePartType.Png);
            using (var png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                png.Position = 0;
                part.FeedData(png);
            }
            long cx = image.Width * 9525L, cy = image.Height * 9525L;
            uint id = (uint)main.ImageParts.Count();
            var picture = new PIC.Picture(
                new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = id, Name = "Picture " + id }, new PIC.NonVisualPictureDrawingProperties()),
                new PIC.BlipFill(new A.Blip { Embed = main.GetIdOfPart(part) }, new A.Stretch(new A.FillRectangle())),
                new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));
            return new W.Run(new W.Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = id, Name = "Picture " + id },
                new A.Graphic(new A.GraphicData(picture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0 }));
        }
    }

    public class WordDocumentSettings
    {
        readonly WordDocument document;

        internal WordDocumentSettings(WordDocument document) { this.document = document; }

        // The compatibilityMode setting in w:compat; a file without it is in Word 2007's mode.
        public CompatibilityMode CompatibilityMode
        {
            get
            {
                var setting = Setting(false);
                return setting == null ? CompatibilityMode.Word2007 : (CompatibilityMode)int.Parse(setting.Val);
            }
            set { Setting(true).Val = ((int)value).ToString(); }
        }

        W.CompatibilitySetting Setting(bool create)
        {
            var main = document.Package.MainDocumentPart;
            var part = main.DocumentSettingsPart;
            if (part == null && create)
                (part = main.AddNewPart<DocumentSettingsPart>()).Settings = new W.Settings();
            var compat = part?.Settings.GetFirstChild<W.Compatibility>();
            if (compat == null && create)
                compat = part.Settings.AppendChild(new W.Compatibility());
            var setting = compat?.Elements<W.CompatibilitySetting>().FirstOrDefault(s => s.Name?.InnerText == "compatibilityMode");
            if (setting == null && create)
                setting = compat.AppendChild(new W.CompatibilitySetting { Name = W.CompatSettingNameValues.CompatibilityMode, Uri = "http://schemas.microsoft.com/office/word" });
            return setting;
        }
    }

    public class Entity : IEntity
    {
        internal readonly WordDocument Document;
        internal readonly OpenXmlElement Element;

        internal Entity(WordDocument document, OpenXmlElement element)
        {
            Document = document;
            Element = element;
        }

        public WParagraph OwnerParagraph => new WParagraph(Document, Element.Ancestors<W.Paragraph>().First());
    }

    public class EntityCollection
    {
        readonly OpenXmlElement owner;

        internal EntityCollection(OpenXmlElement owner) { this.owner = owner; }

        /// <summary>
        /// This indexes the paragraph's child XML elements, so paragraph properties and whole runs
        /// count as entries, while DocIO's Items holds only paragraph items such as text ranges; an
        /// index here can differ from DocIO's for the same paragraph.
        /// </summary>
        public int IndexOf(IEntity entity) => owner.ChildElements.ToList().IndexOf(((Entity)entity).Element);

        public void Insert(int index, IEntity entity) => owner.InsertAt(((Entity)entity).Element, index);
    }

    public class BookmarkStart : Entity
    {
        internal BookmarkStart(WordDocument document, W.BookmarkStart start) : base(document, start) { }

        public BookmarkStart(IWordDocument document, string name)
            : base((WordDocument)document, new W.BookmarkStart { Name = name, Id = NewId((WordDocument)document) }) { }

        static string NewId(WordDocument document) =>
            (document.Body.Descendants<W.BookmarkStart>().Select(s => int.TryParse(s.Id, out int id) ? id : 0).DefaultIfEmpty(0).Max() + 1).ToString();
    }

    public class BookmarkEnd : Entity
    {
        internal BookmarkEnd(WordDocument document, W.BookmarkEnd end) : base(document, end) { }

        // The end takes the id of the start of that name, which must already be in the document.
        public BookmarkEnd(IWordDocument document, string name)
            : base((WordDocument)document, new W.BookmarkEnd { Id = ((WordDocument)document).Body.Descendants<W.BookmarkStart>().First(s => s.Name.Value == name).Id.Value }) { }
    }

    public class Bookmark
    {
        readonly WordDocument document;
        readonly W.BookmarkStart start;

        internal Bookmark(WordDocument document, W.BookmarkStart start)
        {
            this.document = document;
            this.start = start;
        }

        public string Name => start.Name;

        public BookmarkStart BookmarkStart => new BookmarkStart(document, start);

        public BookmarkEnd BookmarkEnd => new BookmarkEnd(document, document.Body.Descendants<W.BookmarkEnd>().First(e => e.Id.Value == start.Id.Value));
    }

    public class BookmarkCollection : IEnumerable
    {
        readonly WordDocument document;

        internal BookmarkCollection(WordDocument document) { this.document = document; }

        public IEnumerator GetEnumerator() => document.Body.Descendants<W.BookmarkStart>().Select(s => new Bookmark(document, s)).ToList().GetEnumerator();

        public Bookmark FindByName(string name) => this.Cast<Bookmark>().FirstOrDefault(b => b.Name == name);

        // Takes the bookmark's marks away and leaves its content.
        public void Remove(Bookmark bookmark)
        {
            bookmark.BookmarkEnd.Element.Remove();
            bookmark.BookmarkStart.Element.Remove();
        }
    }

    public class BookmarksNavigator
    {
        readonly WordDocument document;
        Bookmark current;

        public BookmarksNavigator(IWordDocument document) { this.document = (WordDocument)document; }

        public void MoveToBookmark(string name, bool isStart = true, bool isAfter = false)
        {
            // isStart and isAfter are ignored here, and InsertParagraph always inserts at the
            // bookmark's start; in DocIO they choose whether the navigator sits at the bookmark's
            // start or end, before or after the mark.
            current = document.Bookmarks.FindByName(name) ?? throw new ArgumentException("No bookmark named " + name);
        }

        // What lies between the bookmark's start and end becomes the text, in the format of the first run taken away.
        public void ReplaceBookmarkContent(string text, bool saveFormatting)
        {
            OpenXmlElement start = current.BookmarkStart.Element, end = current.BookmarkEnd.Element;
            var holdsEnd = new HashSet<OpenXmlElement>(end.Ancestors());
            var removed = new List<OpenXmlElement>();
            bool inside = false;
            foreach (var element in document.Body.Descendants())
            {
                if (element == end)
                    break;
                if (inside && !holdsEnd.Contains(element) && !(element is W.ParagraphProperties || element is W.BookmarkStart || element is W.BookmarkEnd)
                    && !element.Ancestors().Any(removed.Contains))
                    removed.Add(element);
                inside |= element == start;
            }
            var format = removed.Select(e => e as W.Run ?? e.Descendants<W.Run>().FirstOrDefault()).FirstOrDefault(r => r != null)?.RunProperties;
            removed.ForEach(e => e.Remove());
            start.InsertAfterSelf(WordDocument.TextRun(text, saveFormatting ? format : null));
        }

        // The paragraph's content goes in at the bookmark's start, inside the bookmark.
        public void InsertParagraph(WParagraph paragraph)
        {
            OpenXmlElement at = current.BookmarkStart.Element;
            foreach (var child in paragraph.Element.ChildElements.Where(c => !(c is W.ParagraphProperties)))
                at = at.InsertAfterSelf(child.CloneNode(true));
        }
    }

    public class WParagraph : Entity
    {
        public WParagraph(IWordDocument document) : base((WordDocument)document, new W.Paragraph()) { }

        internal WParagraph(WordDocument document, W.Paragraph paragraph) : base(document, paragraph) { }

        public EntityCollection Items => new EntityCollection(Element);

        public EntityCollection ChildEntities => Items;

        public void AppendText(string text) => Element.AppendChild(WordDocument.TextRun(text, null));

        public void AppendBreak(BreakType type) => Element.AppendChild(new W.Run(new W.Break()));

        public void AppendPicture(Image image) => Element.AppendChild(Document.PictureRun(image));
    }

    public class WSection
    {
        readonly W.Body body;

        internal WSection(W.Body body) { this.body = body; }

        public WTextBody[] ChildEntities => new[] { new WTextBody(body) };
    }

    public class WTextBody
    {
        readonly W.Body body;

        internal WTextBody(W.Body body) { this.body = body; }

        // The legacy text form fields.
        public WFormField[] FormFields => body.Descendants<W.FormFieldData>().Where(f => f.GetFirstChild<W.TextInput>() != null).Select(f => new WFormField(f)).ToArray();
    }

    public class WFormField
    {
        readonly W.FormFieldData data;

        internal WFormField(W.FormFieldData data) { this.data = data; }

        public string Name => data.GetFirstChild<W.FormFieldName>()?.Val;

        // The field's result: the runs between its separate and end marks.
        public string Text
        {
            set
            {
                var runs = data.Ancestors<W.Run>().First().ElementsAfter().ToList();
                int separate = runs.FindIndex(r => Mark(r, "separate")), end = runs.FindIndex(r => Mark(r, "end"));
                var result = runs.Skip(separate + 1).Take(end - separate - 1).OfType<W.Run>().ToList();
                var format = result.FirstOrDefault()?.RunProperties;
                runs[separate].InsertAfterSelf(WordDocument.TextRun(value, format));
                result.ForEach(r => r.Remove());
            }
        }

        static bool Mark(OpenXmlElement run, string type) => run.Elements<W.FieldChar>().Any(f => f.FieldCharType?.InnerText == type);
    }
}
