/*
 * Checks that clsWordEdit and clsExcelEdit give the same Bar25I text, and that each turns CR and
 * CRLF breaks into its own form (vertical tab for Word, line feed for Excel) while keeping '#'.
 * Parallel runs are switched off for the whole assembly because Files.Output swaps the shared
 * Console.Out, and the tests also share one database.
 */
using OnDocOffice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConvertTests
{
    readonly clsWordEdit word = new clsWordEdit("", "", "", "", "");
    readonly clsExcelEdit excel = new clsExcelEdit("", "", "");

    /// <summary>
    /// "0123" and "123" expect the same text, and input without digits keeps only the surrounding
    /// characters.
    /// </summary>
    [Theory]
    [InlineData("0123", "{\"8} ")]
    [InlineData("123", "{\"8} ")]
    [InlineData("899095", "{z\u00a1\u00a6} ")]
    [InlineData(" 12-34 a ", "{-C} ")]
    [InlineData("abc", "{} ")]
    public void Bar25I_encodes_digit_pairs_in_both_classes(string input, string expected)
    {
        Assert.Equal(expected, word.Bar25I(input));
        Assert.Equal(expected, excel.Bar25I(input));
    }

    [Theory]
    [InlineData("a\rb", "a\vb", "a\nb")]
    [InlineData("a\r\nb\r\n\r\nc", "a\vb\v\vc", "a\nb\n\nc")]
    [InlineData("Nr. #5\r\n#", "Nr. #5\v#", "Nr. #5\n#")]
    public void Line_breaks_are_converted_and_hash_stays(string input, string inWord, string inExcel)
    {
        Assert.Equal(inWord, word.convert_wordfelder(input));
        Assert.Equal(inExcel, excel.convert_excel(input));
    }

    [Fact]
    public void Convert_excel_passes_null_through()
    {
        Assert.Null(excel.convert_excel(null));
    }
}
