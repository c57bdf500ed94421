using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DocumentFormat.OpenXml.Packaging;
using Npgsql;
using W = DocumentFormat.OpenXml.Wordprocessing;

// The tests' templates, the database and the signature service stand-in, started once in-process.
static class Files
{
    public const string Db = "Host=localhost;Username=officelib;Password=officelib;Database=officelib";
    public const string Key = "test-key";
    static readonly Lazy<string> signatures = new Lazy<string>(() =>
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        new SignatureService.Server(port, Data(""), Key);
        return "http://localhost:" + port + "/";
    });

    public static string SignatureUri => signatures.Value;

    public static string Data(string name) => Path.Combine(Path.GetDirectoryName(new Uri(typeof(Files).Assembly.CodeBase).LocalPath), "data", name);

    // Runs the SQL with the values as parameters @p0, @p1, ... and gives the first column of the first row.
    public static object Sql(string sql, params object[] values)
    {
        using (var connection = new NpgsqlConnection(Db))
        using (var command = new NpgsqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            connection.Open();
            return command.ExecuteScalar();
        }
    }

    // What the action prints on standard output.
    public static string Output(Action action)
    {
        var output = new StringWriter();
        var before = Console.Out;
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(before); }
        return output.ToString();
    }

    public static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Copy(string name)
    {
        string path = TempDir() + name;
        File.Copy(Data(name), path);
        return path;
    }

    public static string Base64(string name) => Convert.ToBase64String(File.ReadAllBytes(Data(name)));

    // The text of each paragraph of the document's body, and how many pictures each holds.
    public static (string Text, int Pictures)[] Paragraphs(Stream docx)
    {
        using (var document = WordprocessingDocument.Open(docx, false))
            return document.MainDocumentPart.Document.Body.Elements<W.Paragraph>()
                .Select(p => (string.Concat(p.Descendants<W.Text>().Select(t => t.Text)), p.Descendants<W.Drawing>().Count())).ToArray();
    }

    public static (string Text, int Pictures)[] Paragraphs(string path)
    {
        using (var file = File.OpenRead(path))
            return Paragraphs(file);
    }
}
