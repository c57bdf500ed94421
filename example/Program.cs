// Fills a copy of a Word (.docx) or Excel (.xlsx) template and prints the copy's path.
// Usage: Example.exe TEMPLATE NAME=VALUE ...  (NAME: a bookmark, form field or $$ placeholder; in Excel a defined name)
using System;
using System.IO;
using Helper;
using Model;
using OnDocOffice;

class Program
{
    static void Main(string[] args)
    {
        var data = new clsDocData { Dokumentid = "" };
        for (int i = 1; i < args.Length; i++)
        {
            string[] pair = args[i].Split(new[] { '=' }, 2);
            data.DocValues.Add(new clsDocValue { TMBeginn = pair[0], FieldName = pair[0], Value = pair[1] });
        }
        string name = Path.GetFileNameWithoutExtension(args[0]) + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
        string copy = Path.Combine(Path.GetTempPath(), name + Path.GetExtension(args[0]));
        if (Path.GetExtension(args[0]).ToLowerInvariant() == ".xlsx")
        {
            var dok = new clsdok();
            new clsExcelEdit("", "", "").Generate_Excel_in_Office(ref data, ref dok, new clsFileHelper().Base64FromFile(args[0]), "", Path.GetTempPath(), name, "Excel", "xlsx", 0, 0);
        }
        else
        {
            File.Copy(args[0], copy);
            new clsWordEdit("", copy, "", "", "").Fill_Bookmarks_from_Word(copy, data);
        }
        Console.WriteLine(copy);
    }
}
