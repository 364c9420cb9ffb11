/*
 * Writes entities into an xlsx workbook with ExcelEntityWriter, saves it to a stream or a file,
 * and reads it back with ExcelEntityReader, reusing the CSV tests' People and AssertPeople. It
 * checks sheet row numbers, placement at given CellCoordinates, error rows for values that do not
 * convert, and exceptions for a missing sheet, an empty sheet and a missing required column. The
 * last test checks rejection of bad sheet names, negative coordinates and primitive types.
 */
using System.IO.Compression;
using Briraria.Delo.Utils.Serialization;
using Briraria.Delo.Utils.Serialization.Attributes;
using Briraria.Delo.Utils.Serialization.Excel;
using Briraria.Delo.Utils.Serialization.Excel.Exceptions;
using Briraria.Delo.Utils.Serialization.Excel.Readers;
using Briraria.Delo.Utils.Serialization.Excel.Writers;
using Xunit;

namespace Briraria.Delo.Utils.Tests;

/// <summary>
/// Shares the sheet title Люди and the headers with Person but types Age as string. Text like
/// 'много' can therefore be written, then read back as Person to cause a conversion error.
/// </summary>
[Worksheet("Люди")]
public class PersonWithTextAge
{
    [Column("Имя", 1)]
    public string Name { get; set; }

    [Column("Возраст", 2)]
    public string Age { get; set; }
}

public class ExcelTests
{
    /// <summary>
    /// Runs the callback on a fresh writer and saves into a new stream, which is returned open for
    /// a reader after the writer is disposed.
    /// </summary>
    private static MemoryStream Save(Action<ExcelEntityWriter> write)
    {
        var stream = new MemoryStream();
        using var writer = new ExcelEntityWriter();
        write(writer);
        writer.SaveWorkbook(stream);
        return stream;
    }

    [Fact]
    public void WriteEntities_ThenReadEntities_GivesEntitiesBackThroughStreamAndFile()
    {
        using var stream = Save(writer => writer.WriteEntities(CsvTests.People));
        using (var reader = new ExcelEntityReader(stream))
        {
            var rows = reader.ReadEntities<Person>().ToList();
            CsvTests.AssertPeople(rows);
            // Expected RowIndex values are sheet row numbers: the header occupies row 1 and the
            // people rows 2 and 3.
            Assert.Equal(new[] { 2, 3 }, rows.Select(x => x.RowIndex));
        }

        var path = Path.GetTempFileName() + ".xlsx";
        try
        {
            using (var writer = new ExcelEntityWriter())
            {
                writer.WriteEntities(CsvTests.People);
                writer.SaveWorkbook(path);
            }

            using (var reader = new ExcelEntityReader(path))
            {
                CsvTests.AssertPeople(reader.ReadEntities<Person>());
            }

            using var zip = ZipFile.OpenRead(path);
            using var workbookXml = new StreamReader(zip.GetEntry("xl/workbook.xml")!.Open());
            // The saved workbook.xml is expected to define a name equal to the sheet title, so the
            // written area is registered as a named range.
            Assert.Contains("definedName name=\"Люди\"", workbookXml.ReadToEnd());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void WriteHeadersAndEntity_AtCoordinates_AreReadFromThere()
    {
        using var stream = Save(writer =>
        {
            // Headers go to row coordinate 2 and Ivan's row to coordinate 3 on the Люди sheet.
            // Reading from (2, 1) finds exactly one entity, whose expected RowIndex of 4 is one
            // greater than its row coordinate.
            writer.WriteHeaders<Person>(new CellCoordinates(2, 1));
            writer.WriteEntity(CsvTests.People[1], writer.CreateWorksheet<Person>(), new CellCoordinates(3, 1));
        });

        using var reader = new ExcelEntityReader(stream);
        var row = Assert.Single(reader.ReadEntities<Person>(null, new CellCoordinates(2, 1)));
        Assert.Equal((ReadStatus.Success, "Иван", 41, 4), (row.ReadStatus, row.Entity.Name, row.Entity.Age, row.RowIndex));
    }

    [Fact]
    public void ReadEntities_ValueThatCannotBeTurnedComesBackAsErrorRow()
    {
        // Anna's Age 'много' cannot become Person's int Age, so her row returns as an error naming
        // Возраст. Ivan's text '41' still converts.
        using var stream = Save(writer => writer.WriteEntities(new[] { new PersonWithTextAge { Name = "Анна", Age = "много" }, new PersonWithTextAge { Name = "Иван", Age = "41" } }));

        using var reader = new ExcelEntityReader(stream);
        var rows = reader.ReadEntities<Person>().ToList();
        Assert.Equal(ReadStatus.Error, rows[0].ReadStatus);
        Assert.Contains("Возраст", rows[0].Error.Message);
        Assert.Equal(2, rows[0].RowIndex);
        Assert.Equal(41, rows[1].Entity.Age);
    }

    [Fact]
    public void ReadEntities_ErrorsForMissingSheetEmptySheetAndMissingRequiredColumn()
    {
        // Item has no Worksheet attribute, so TypeDescription titles its sheet Item, and the
        // workbook has no Люди sheet.
        using (var reader = new ExcelEntityReader(Save(writer => writer.WriteEntities(new[] { new Item { Count = 1 } }))))
        {
            Assert.Throws<WorksheetNotFoundException>(() => reader.ReadEntities<Person>());
        }

        // The Люди sheet is created but never filled, so it counts as containing no data.
        using (var reader = new ExcelEntityReader(Save(writer => writer.CreateWorksheet<Person>())))
        {
            Assert.Throws<WorksheetContainsNoDataException>(() => reader.ReadEntities<Person>());
        }

        // Item rows written into the Люди sheet give a Count header but no Имя; the exception is
        // expected to report the header in upper case.
        using (var reader = new ExcelEntityReader(Save(writer => writer.WriteEntities(new[] { new Item { Count = 1 } }, writer.CreateWorksheet<Person>()))))
        {
            Assert.Equal("ИМЯ", Assert.Throws<WorksheetNotContainRequiredColumnException>(() => reader.ReadEntities<Person>()).ColumnHeader);
        }
    }

    [Fact]
    public void Writer_RejectsForbiddenSheetNameNegativeCoordinatesAndPrimitives()
    {
        using var writer = new ExcelEntityWriter();

        // '/' is one of the characters Excel forbids in sheet names.
        Assert.Throws<InvalidWorksheetNameException>(() => writer.CreateWorksheet<Person>("a/b"));
        Assert.Throws<IndexOfCellOutOfWorksheet>(() => new CellCoordinates(-1));
        // string is excluded by TypeDescription.CanBeSerialized.
        Assert.Throws<EntityCannotBeSerializedException>(() => writer.WriteEntities(new[] { "x" }));
    }

    public class Item
    {
        public int Count { get; set; }
    }
}
