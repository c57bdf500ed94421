using System;
using System.IO;
using Model;
using OnDocOffice;
using Xunit;

public class WordDriveTests
{
    static readonly string NL = Environment.NewLine;

    /// <summary>
    /// Adds a vorlage row numbered one above the highest nr (1 on an empty table; after 41 comes
    /// 42) and returns that number.
    /// </summary>
    static int NewVorlage(string type) => (int)Files.Sql("insert into vorlage (nr, dateityp, applikation) select coalesce(max(nr), 0) + 1, @p0, 'Office' from vorlage returning nr", type);

    [Fact]
    public void Edit_Document_opens_shows_and_runs_the_documents_macros_in_order()
    {
        string id = Guid.NewGuid().ToString(), file = Files.Copy("template.docx");
        // Two macros for this document, listed out of order, and one for another id that must not
        // run.
        Files.Sql("insert into ondoc_macros (makro, dokumentid, reihenfolge) values ('Zweites', @p0, 2), ('Erstes', @p0, 1), ('Fremdes', @p1, 0)", id, id + "x");

        string output = Files.Output(() => new clsWordEdit(Files.Db, file, id, "", "").Edit_Document(true));
        // Autoexec runs before the file opens, then Word is shown, then the document's macros run
        // by reihenfolge: Erstes (1) before Zweites (2).
        Assert.Equal("Word: macro Autoexec run" + NL + "Word: " + file + " opened" + NL + "Word: shown" + NL
            + "Word: macro Erstes run" + NL + "Word: macro Zweites run" + NL, output);

        // With false, only Autoexec runs and the document's macros are skipped.
        output = Files.Output(() => new clsWordEdit(Files.Db, file, id, "", "").Edit_Document(false));
        Assert.Equal("Word: macro Autoexec run" + NL + "Word: " + file + " opened" + NL + "Word: shown" + NL, output);
    }

    [Fact]
    public void Run_macros_runs_the_templates_macros_and_DokumentSchuetzen_protects_the_document()
    {
        int nr = NewVorlage("DOCX");
        // The third row belongs to a vorlage number far beyond this one, so it must not run.
        Files.Sql("insert into vorlage_makros (makro, office_vorlagenr, reihenfolge) values ('DokumentSchuetzen', @p0, 2), ('Kopf', @p0, 1), ('Fremdes', @p0 + 1000000, 1)", nr);
        string file = Files.Copy("template.docx");
        var edit = new clsWordEdit(Files.Db, file, "", "", "");
        edit.Start_Application();
        edit.word.Documents.Open(file);
        var data = new clsDocData { VorlageNr = nr };

        string output = Files.Output(() => edit.run_macros(ref data, Files.Db));
        // For DokumentSchuetzen the protection line comes before the macro's own line.
        Assert.Equal("Word: shown" + NL + "Word: macro Kopf run" + NL + "Word: " + file + " protected (wdAllowOnlyFormFields)" + NL
            + "Word: macro DokumentSchuetzen run" + NL, output);
    }

    [Fact]
    public void Insert_Datamatrix_puts_the_picture_at_the_cursor()
    {
        string file = Files.Copy("template.docx");
        var edit = new clsWordEdit(Files.Db, file, "", "", "");
        edit.Start_Application();
        edit.word.Documents.Open(file);
        edit.Insert_Datamatrix(Files.Data("7.png"));
        edit.word.ActiveDocument.Save();

        // The first paragraph keeps its text and gains one picture, so the picture goes in without
        // replacing anything.
        Assert.Equal(("Name: XXX", 1), Files.Paragraphs(file)[0]);
    }

    [Fact]
    public void Insert_signature_signs_a_stored_Word_document_and_leaves_others()
    {
        // Three stored documents: word and right hold template.docx under a DOCX vorlage, and
        // excel holds plain text under an XLSX vorlage.
        string tempdir = Files.TempDir(), word = Guid.NewGuid().ToString(), right = word + "r", excel = word + "x";
        int docx = NewVorlage("DOCX"), xlsx = NewVorlage("XLSX");
        // Parameters by position: @p0 word, @p1 docx, @p2 xlsx, @p3 the template as base64, @p4
        // right, @p5 excel.
        Files.Sql("insert into dokument (dokumentid, vorlagenr, inhalt) values (@p0, @p1, @p3), (@p4, @p1, @p3), (@p5, @p2, 'ungelesen')",
            word, docx, xlsx, Files.Base64("template.docx"), right, excel);
        var edit = new clsWordEdit(Files.Db, "", "", Files.SignatureUri, Files.Key);

        Assert.True(edit.insert_signature(word, "7", "8", tempdir));
        // With "-1" as the first signature, only paragraph 5 gets a picture.
        Assert.True(edit.insert_signature(right, "-1", "8", tempdir));
        Assert.True(edit.insert_signature(excel, "7", "8", tempdir));
        // The call with "99" must throw, and the captured output still ends with Word quitting.
        string failed = Files.Output(() => Assert.ThrowsAny<Exception>(() => edit.insert_signature(word, "7", "99", tempdir)));
        Assert.EndsWith("Word: quit" + NL, failed);

        var signed = Files.Paragraphs(new MemoryStream(Convert.FromBase64String((string)Files.Sql("select inhalt from dokument where dokumentid = @p0", word))));
        // Paragraphs 4 and 5 are the two signer lines, and each got one picture from the "7", "8"
        // call.
        Assert.Equal((1, 1), (signed[4].Pictures, signed[5].Pictures));
        signed = Files.Paragraphs(new MemoryStream(Convert.FromBase64String((string)Files.Sql("select inhalt from dokument where dokumentid = @p0", right))));
        Assert.Equal((0, 1), (signed[4].Pictures, signed[5].Pictures));
        // The XLSX document reports success but its stored content is left untouched.
        Assert.Equal("ungelesen", Files.Sql("select inhalt from dokument where dokumentid = @p0", excel));
        // Every temporary file, including those from the failed call, is gone from tempdir.
        Assert.Empty(Directory.GetFileSystemEntries(tempdir));
    }
}
