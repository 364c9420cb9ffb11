/*
 * Builds a sample order, prints it through a FormatExpression template, then writes its order
 * lines as comma-separated CSV to standard output.
 */
using System.Text;
using Briraria.Delo.Utils;
using Briraria.Delo.Utils.Serialization.Attributes;
using Briraria.Delo.Utils.Serialization.Csv;
using Briraria.Delo.Utils.Serialization.Csv.Writers;

var order = new Order
{
    Number = "A-17",
    Client = "ООО «Ромашка»",
    Lines = new List<OrderLine>
    {
        new() { Title = "Бумага", Count = 10 },
        new() { Title = "Папки", Count = 3 },
    }
};

Console.WriteLine(new FormatExpression("Заказ {Number} для {Client}: {Lines=>{Title} x {Count}{br(; )}}").Eval(order));

using var output = Console.OpenStandardOutput();
// UTF8Encoding(false) writes no byte order mark, so the CSV output starts directly with its text.
new CsvEntityWriter(new CsvOptions { FieldSeparator = FieldSeparator.Comma, Encoding = new UTF8Encoding(false) }).WriteEntities(order.Lines, output);

public class Order
{
    public string Number { get; set; }
    public string Client { get; set; }
    public List<OrderLine> Lines { get; set; }
}

public class OrderLine
{
    /// <summary>
    /// PropertyDescription takes the column header and order from this attribute; without it, the
    /// property name and order 0 are used.
    /// </summary>
    [Column("Наименование", 1)]
    public string Title { get; set; }

    [Column("Количество", 2)]
    public int Count { get; set; }
}
