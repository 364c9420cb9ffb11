/*
 * Round-trips two Person entities through CsvEntityWriter and CsvEntityReader, both via a file and
 * via in-memory streams. It checks header text, column order and the separators chosen by
 * CsvOptions. Other tests pin reader behaviour on a bad cell value, a missing required column, an
 * empty input and a repeated header, and the writer's refusal of a primitive element type. People
 * and AssertPeople are shared with the Excel tests.
 */
using System.Text;
using Briraria.Delo.Utils.Serialization;
using Briraria.Delo.Utils.Serialization.Attributes;
using Briraria.Delo.Utils.Serialization.Csv;
using Briraria.Delo.Utils.Serialization.Csv.Readers;
using Briraria.Delo.Utils.Serialization.Csv.Writers;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Xunit;

namespace Briraria.Delo.Utils.Tests;

public enum Grade
{
    Low,
    High
}

/// <summary>
/// Column gives header text and order, Required makes Имя mandatory on read, and Ignore keeps
/// Secret out of the round trip; AssertPeople checks this by expecting Secret to stay null.
/// </summary>
[Worksheet("Люди")]
public class Person
{
    [Column("Имя", 1), Required]
    public string Name { get; set; }

    [Column("Возраст", 2)]
    public int Age { get; set; }

    [Ignore]
    public string Secret { get; set; }

    [Column("Код", 3)]
    public Guid? Code { get; set; }

    [Column("Уровень", 4)]
    public Grade Grade { get; set; }

    [Column("Примечание", 5)]
    public string Note { get; set; }
}

public class CsvTests
{
    /// <summary>
    /// The first person puts the field separator, quotes and doubled quotes into text and fills
    /// every column. The second leaves Code and Note null to cover empty cells.
    /// </summary>
    public static readonly Person[] People =
    {
        new() { Name = "Анна; Мария", Age = 30, Secret = "s", Code = Guid.Parse("6f9619ff-8b86-d011-b42d-00cf4fc964ff"), Grade = Grade.High, Note = "\"n\" и \"\"" },
        new() { Name = "Иван", Age = 41, Grade = Grade.Low },
    };

    private static string Write(CsvOptions options)
    {
        using var stream = new MemoryStream();
        new CsvEntityWriter(options).WriteEntities(People, stream);
        // Decodes with the options' encoding or UTF-8 and trims a leading byte-order mark, so
        // assertions can match from the first header.
        return (options?.Encoding ?? Encoding.UTF8).GetString(stream.ToArray()).TrimStart('\uFEFF');
    }

    private static List<Row<Person>> Read(string csv, CsvOptions options = null)
    {
        // The CSV text is always encoded as UTF-8 here, whatever encoding the options name.
        return new CsvEntityReader(options).ReadEntities<Person>(new MemoryStream(Encoding.UTF8.GetBytes(csv))).ToList();
    }

    internal static void AssertPeople(IEnumerable<Row<Person>> rows)
    {
        var read = rows.ToList();
        Assert.All(read, x => Assert.Equal(ReadStatus.Success, x.ReadStatus));
        // A null Note is compared as empty text, so an empty cell read back as an empty string
        // still matches.
        Assert.Equal(People.Select(x => (x.Name, x.Age, x.Code, x.Grade, x.Note ?? "")),
            read.Select(x => (x.Entity.Name, x.Entity.Age, x.Entity.Code, x.Entity.Grade, x.Entity.Note ?? "")));
        Assert.All(read, x => Assert.Null(x.Entity.Secret));
    }

    [Fact]
    public void WriteEntities_ThenReadEntities_GivesEntitiesBackThroughFile()
    {
        var path = Path.GetTempFileName();
        try
        {
            new CsvEntityWriter().WriteEntities(People, path);
            AssertPeople(new CsvEntityReader().ReadEntities<Person>(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void WriteEntities_UsesHeadersOrderAndSeparatorsFromOptions()
    {
        // With null options the expected output uses semicolons and LF, leaves headers unquoted
        // and quotes every data value, including the number 30.
        Assert.StartsWith("Имя;Возраст;Код;Уровень;Примечание\n\"Анна; Мария\";\"30\";", Write(null));

        foreach (var options in new[]
        {
            new CsvOptions { FieldSeparator = FieldSeparator.Comma, LineSeparator = LineSeparator.CRLF },
            new CsvOptions { FieldSeparator = FieldSeparator.Tab },
        })
        {
            var csv = Write(options);
            Assert.StartsWith(string.Join(CsvSeparator.GetFieldSeparator(options.FieldSeparator), "Имя", "Возраст") + CsvSeparator.GetFieldSeparator(options.FieldSeparator), csv);
            // After splitting on the chosen line separator, index 2 is Ivan's row: the header is 0
            // and Anna is 1.
            Assert.Contains("\"Иван\"", csv.Split(CsvSeparator.GetLineSeparator(options.LineSeparator))[2]);
            AssertPeople(Read(csv, options));
        }
    }

    [Fact]
    public void ReadEntities_ReportsBadValueAndKeepsReadingOtherRows()
    {
        // 'много' does not convert to int Age, so data row 1 becomes an error naming Возраст.
        // Reading continues, and row 2 parses; RowIndex counts data rows from 1 after the header.
        var rows = Read("Имя;Возраст\nАнна;много\nИван;41\n");

        Assert.Equal(ReadStatus.Error, rows[0].ReadStatus);
        Assert.Contains("Возраст", rows[0].Error.Message);
        Assert.Equal(1, rows[0].RowIndex);
        Assert.Equal((ReadStatus.Success, "Иван", 41, 2), (rows[1].ReadStatus, rows[1].Entity.Name, rows[1].Entity.Age, rows[1].RowIndex));
    }

    [Fact]
    public void ReadEntities_RequiredColumnMissingAndEmptyFile()
    {
        // The header lacks Имя, which Person marks Required, so the whole read throws and reports
        // that header. An empty input instead yields no rows at all.
        var error = Assert.Throws<WorksheetNotContainRequiredColumnException>(() => Read("Возраст\n41\n"));
        Assert.Equal("Имя", error.ColumnHeader);

        Assert.Empty(Read(""));
    }

    [Fact]
    public void ReadEntities_RepeatedColumnIsReadFromItsFirstPlace()
    {
        // When Имя appears twice, the first column wins, so Name is Анна, not Мария.
        Assert.Equal("Анна", Read("Имя;Возраст;Имя\nАнна;30;Мария\n")[0].Entity.Name);
    }

    [Fact]
    public void WriteEntities_RejectsTypeThatCannotBeSerialized()
    {
        // int is primitive, and TypeDescription sets CanBeSerialized to false for primitives; the
        // writer is expected to throw.
        Assert.Throws<EntityCannotBeSerializedException>(() => new CsvEntityWriter().WriteEntities(new[] { 1, 2 }, new MemoryStream()));
    }
}
