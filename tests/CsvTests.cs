/*
 * Reads CSV text through CsvFileReader and checks the rows it builds. The Read helper turns a
 * string into a UTF-8 stream, sets the delimiter and quote characters, and collects every row with
 * ReadAll. The tests cover quoted fields, doubled quotes and embedded line breaks, a custom
 * delimiter and quote pair, and how each EmptyLineBehavior treats a blank line between two rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mono.Csv;
using Xunit;

public class CsvTests
{
    /// <summary>
    /// Delimiter and Quote are set after construction but before ReadAll, so they are in force for
    /// the whole parse. The returned list holds one inner list per row, in the order the rows
    /// appear in the text.
    /// </summary>
    private static List<List<string>> Read(string iText, EmptyLineBehavior iBehavior, char iDelimiter = ',', char iQuote = '"')
    {
        CsvFileReader lReader = new CsvFileReader(new MemoryStream(Encoding.UTF8.GetBytes(iText)), iBehavior);
        lReader.Delimiter = iDelimiter;
        lReader.Quote = iQuote;
        List<List<string>> lRows = new List<List<string>>();
        lReader.ReadAll(lRows);
        return lRows;
    }

    [Fact]
    public void QuotedFieldsKeepCommasQuotesAndLineBreaks()
    {
        // The first row ends in a comma before its CRLF, which gives a trailing empty field. The
        // rows that follow end in LF, CR and then end of text, so all three line endings split
        // rows.
        List<List<string>> lRows = Read("id,\"a, b\",\"say \"\"hi\"\"\",\"one\r\ntwo\",\r\nx,y\ny2\rz", EmptyLineBehavior.Ignore);

        Assert.Equal(new[] { "id", "a, b", "say \"hi\"", "one\r\ntwo", "" }, lRows[0]);
        Assert.Equal(new[] { "x", "y" }, lRows[1]);
        Assert.Equal(new[] { "y2" }, lRows[2]);
        Assert.Equal(new[] { "z" }, lRows[3]);
        Assert.Equal(4, lRows.Count);
    }

    [Fact]
    public void DelimiterAndQuoteComeFromCsvFileCommon()
    {
        // A semicolon delimits and a single quote quotes. The doubled '' inside the quoted field
        // becomes one quote, and the comma in d,e is plain text here.
        List<List<string>> lRows = Read("a;'b;''c''';d,e\r\n", EmptyLineBehavior.Ignore, ';', '\'');

        Assert.Equal(new[] { "a", "b;'c'", "d,e" }, Assert.Single(lRows));
    }

    [Theory]
    [InlineData(EmptyLineBehavior.NoColumns, "a||b")]
    [InlineData(EmptyLineBehavior.EmptyColumn, "a|[]|b")]
    [InlineData(EmptyLineBehavior.Ignore, "a|b")]
    [InlineData(EmptyLineBehavior.EndOfFile, "a")]
    public void EmptyLinesFollowTheirBehavior(EmptyLineBehavior iBehavior, string iExpected)
    {
        List<List<string>> lRows = Read("a\r\n\r\nb\r\n", iBehavior);

        List<string> lShown = new List<string>();
        foreach (List<string> lRow in lRows)
        {
            // A row holding one empty field is shown as [], while a row with no fields joins to an
            // empty string. So NoColumns gives a||b and EmptyColumn gives a|[]|b.
            lShown.Add(lRow.Count == 1 && lRow[0] == string.Empty ? "[]" : string.Join(",", lRow));
        }
        Assert.Equal(iExpected, string.Join("|", lShown));
    }
}
