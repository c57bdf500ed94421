/*
 * Checks clsWordEdit's DocIO paths, which fill a copy of template.docx without Word, reading the
 * result back paragraph by paragraph. Values are matched by bookmark, by a bookmark pair spanning
 * text, by a $$ placeholder or by a form field name. Signer blocks are checked blank, with
 * facsimile pictures and with a missing picture. get_unterschrift is checked against the signature
 * service's key, and the document helpers on an open WordDocument.
 */
using System.IO;
using Model;
using OnDocOffice;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Xunit;

public class WordFillTests
{
    /// <summary>
    /// Each tuple becomes one clsDocValue, in the order TMBeginn, TMEnd, FieldName, Value.
    /// </summary>
    static clsDocData Data(params (string TMBeginn, string TMEnd, string FieldName, string Value)[] values)
    {
        var data = new clsDocData();
        foreach (var v in values)
            data.DocValues.Add(new clsDocValue { TMBeginn = v.TMBeginn, TMEnd = v.TMEnd, FieldName = v.FieldName, Value = v.Value });
        return data;
    }

    static clsDocData Signers() => Data(("TGEDKName", "", "", "Muster"),
        ("TGEDKVornameNameLinks", "", "", "Anna Aebi"), ("TGEDKFunktionLinks", "", "", "Leiterin"),
        ("TGEDKVornameNameRechts", "", "", "Beat Brun"), ("TGEDKFunktionRechts", "", "", "Berater"));

    /// <summary>
    /// The key defaults to the service's key; any other key is used to show the refusal.
    /// </summary>
    static clsWordEdit Edit(string key = Files.Key) => new clsWordEdit(Files.Db, "", "", Files.SignatureUri, key);

    [Fact]
    public void Fill_Bookmarks_fills_bookmarks_spans_placeholders_and_form_fields()
    {
        string file = Files.Copy("template.docx");
        // "TGEDKFehlt" names a bookmark the template lacks, and its "nie" must appear nowhere.
        Edit().Fill_Bookmarks_from_Word(file, Data(("TGEDKName", "", "", "Muster\r\nZweite"), ("TGEDKFehlt", "", "", "nie"),
            ("TGEDKVonBeginn", "TGEDKVonEnde", "", "neu"), ("", "", "$$Anrede$$", "Frau Muster"), ("", "", "Ort", "Bern")));

        var paragraphs = Files.Paragraphs(file);
        // The CRLF becomes a break element, which adds no text, so the two lines read joined.
        Assert.Equal("Name: MusterZweite", paragraphs[0].Text);
        Assert.Equal("Von neu Ende", paragraphs[1].Text);
        Assert.Equal("Hallo Frau Muster, willkommen.", paragraphs[2].Text);
        Assert.Equal("Ort: Bern", paragraphs[3].Text);
        // Concatenating the tuples uses their text form, so this searches every paragraph's text.
        Assert.DoesNotContain("nie", string.Concat(paragraphs));
    }

    [Fact]
    public void Form_ohne_Unterschrift_blanks_both_signers()
    {
        string file = Files.Copy("template.docx");
        var data = Signers();
        data.Form_ohne_Unterschrift = "True";
        Edit().Fill_Bookmarks_from_Word(file, data);

        var paragraphs = Files.Paragraphs(file);
        Assert.Equal("Name: Muster", paragraphs[0].Text);
        // Both signer lines lose name and function but keep their separator.
        Assert.Equal(" | ", paragraphs[4].Text);
        Assert.Equal(" | ", paragraphs[5].Text);
    }

    [Fact]
    public void Faksimile_puts_picture_name_and_function_into_each_name_bookmark()
    {
        string file = Files.Copy("template.docx");
        var data = Signers();
        data.As_Faksimile = "True";
        data.Unterschrift_Rechts = "8";
        // Unterschrift_Rechts is set to "8" and the base64 of 7.png is passed; both signer lines
        // end with one picture after name and function.
        Edit().Fill_Bookmarks_from_Word(file, data, Files.Base64("7.png"));

        var paragraphs = Files.Paragraphs(file);
        Assert.Equal(("Anna AebiLeiterin | FL", 1), paragraphs[4]);
        Assert.Equal(("Beat BrunBerater | FR", 1), paragraphs[5]);
    }

    [Fact]
    public void Faksimile_without_a_picture_still_gets_the_name_block()
    {
        string file = Files.Copy("template.docx");
        var data = Signers();
        data.As_Faksimile = "True";
        data.Unterschrift_Links = "99";
        // The left signer has "99" and an empty picture argument, while the right gets 8.png as
        // base64.
        Edit().Fill_Bookmarks_from_Word(file, data, "", Files.Base64("8.png"));

        var paragraphs = Files.Paragraphs(file);
        // The left name block is still written, only without a picture.
        Assert.Equal(("Anna AebiLeiterin | FL", 0), paragraphs[4]);
        Assert.Equal(("Beat BrunBerater | FR", 1), paragraphs[5]);
    }

    [Fact]
    public void Get_unterschrift_needs_the_right_key()
    {
        // The service answers with the base64 of the picture in quotes; a wrong key gives an empty
        // string.
        Assert.Equal("\"" + Files.Base64("7.png") + "\"", Edit().get_unterschrift("7"));
        Assert.Equal("", Edit("wrong").get_unterschrift("7"));
    }

    [Fact]
    public void ReplaceBookmarkContent_Replace_Text_and_compatibility_mode_on_a_document()
    {
        var edit = Edit();
        var document = new WordDocument(File.OpenRead(Files.Data("template.docx")), FormatType.Automatic);
        // The vertical tab becomes a break, so the span reads "ab" in the saved text.
        edit.ReplaceBookmarkContent(ref document, "TGEDKVonBeginn", "TGEDKVonEnde", "a\vb");
        edit.Replace_Text(ref document, "willkommen", "adieu");
        // The expected text shows that this call leaves "Hallo $$Anrede$$" as it was.
        edit.Replace_Text(ref document, "Hallo $$An", "nie");
        edit.Word_Compatibility_Mode(ref document);

        Assert.Equal(CompatibilityMode.Word2013, document.Settings.CompatibilityMode);
        // ReplaceBookmarkContent must not leave its helper bookmark "tempBookmark" behind.
        Assert.Null(document.Bookmarks.FindByName("tempBookmark"));
        var saved = new MemoryStream();
        document.Save(saved, document.ActualFormatType);
        saved.Position = 0;
        var paragraphs = Files.Paragraphs(saved);
        Assert.Equal("Von ab Ende", paragraphs[1].Text);
        Assert.Equal("Hallo $$Anrede$$, adieu.", paragraphs[2].Text);
    }
}
