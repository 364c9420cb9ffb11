/*
 * Exercises FormatExpression templates against a Person with three items. It covers property
 * paths, format strings, value switches, list drill-down with delimiters and row numbers, and
 * label/after pieces that drop when the value is empty. It also covers reflected methods and
 * indexers, html encoding, DataScope functions, positional Format arguments, and errors for
 * malformed or unknown expressions. One check drives FunctionBinder directly through
 * Type.InvokeMember.
 */
using Briraria.Delo.Utils;
using Xunit;

namespace Briraria.Delo.Utils.Tests;

public class FormatExpressionTests
{
    public class Person
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public int Status { get; set; }
        public DateTime Born { get; set; }
        public List<Item> Items { get; set; } = new();

        /// <summary>
        /// The two Show overloads test overload choice: a text argument does not convert to Item,
        /// so the object overload wins, while a null argument binds to the Item overload.
        /// </summary>
        public string Show(Item item) => "item " + item?.Title;

        public string Show(object value) => "any " + value;
    }

    public class Item
    {
        public string Title { get; set; }
        public int Count { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Status 2 and three items, two of them Active, with counts 2 + 5 + 1 = 8; Phone is left null.
    /// </summary>
    private static Person Ann() => new()
    {
        Name = "Ann",
        Status = 2,
        Born = new DateTime(1990, 5, 17),
        Items =
        {
            new Item { Title = "pen", Count = 2, Active = true },
            new Item { Title = "ink", Count = 5, Active = false },
            new Item { Title = "pad", Count = 1, Active = true },
        }
    };

    [Fact]
    public void Eval_FillsPropertiesFormatsAndSwitches()
    {
        // Born takes a custom date pattern, the switch maps Status 2 to done, and Items.Count
        // reads the list's Count property, 3.
        var text = new FormatExpression("{Name} {Born:yyyy-MM-dd} {Status?1:new:2:done:other} {Items.Count}").Eval(Ann());

        Assert.Equal("Ann 1990-05-17 done 3", text);
    }

    [Fact]
    public void Eval_SwitchFallsToDefaultAndLiteralKeepsBraces()
    {
        var person = Ann();
        person.Status = 7;

        // Status 7 matches no case and takes the trailing default; a quoted literal is output
        // as-is, braces included.
        Assert.Equal("other {x}", new FormatExpression("{Status?1:new:2:done:other} {'{x}'}").Eval(person));
    }

    [Fact]
    public void Eval_DrillsOverListWithDelimiterAndRowNumber()
    {
        // $rownum counts from 1, and the br delimiter goes between items only, not after the last.
        var text = new FormatExpression("{Items=>{$rownum}-{Title}{br(; )}}").Eval(Ann());

        Assert.Equal("1-pen; 2-ink; 3-pad", text);
    }

    [Fact]
    public void Eval_LabelAndAfterAreSkippedWhenValueIsEmpty()
    {
        // label is printed before Phone and after is printed after it, each only when Phone has a
        // value; with Phone null only Ann remains.
        var expression = new FormatExpression("{Name}{label( tel )}{Phone}{Phone}{after( call)}");
        var person = Ann();

        Assert.Equal("Ann", expression.Eval(person));

        person.Phone = "5";
        Assert.Equal("Ann tel 55 call", expression.Eval(person));
        // An after piece with no preceding value is dropped.
        Assert.Equal("Ann", new FormatExpression("{after( call)}{Name}").Eval(person));
    }

    [Fact]
    public void Eval_ReflectedMethodIndexerEncodingAndScopeFunction()
    {
        var scope = new DataScope();
        // Greet() is found only through the scope passed to Eval.
        scope.RegisterFunc<Person>("Greet()", p => "Hi " + p.Name);
        var person = Ann();
        person.Name = "<Ann>";

        Assert.Equal("Ann>", new FormatExpression("{Name.Substring(1)}").Eval(person));
        // The quoted name in brackets reads the dictionary by that string key.
        Assert.Equal("v", new FormatExpression("{['key']}").Eval(new Dictionary<string, object> { ["key"] = "v" }));
        person.Items[0].Title = "<p>";
        // текст, уже вычисленный в перечислении, повторно не кодируется
        Assert.Equal("&lt;Ann&gt; Hi &lt;Ann&gt; &lt;p&gt;;ink", new FormatExpression("{$encode=html}{Name} {Greet()} {Items.First(Active)=>{Title}}{Items.ElementAt(1)=>;{Title}}").Eval(person, scope));
        // In Format, {1} is the first extra argument after the data object.
        Assert.Equal("<Ann> and x", FormatExpression.Format("{Name} and {1}", person, "x"));
        Assert.Equal("pen x;ink x;pad x", FormatExpression.Format("{Items=>{Title} {1}{br(;)}}", Ann(), "x"));
        // перегрузка, к параметру которой аргумент не приводится, пропускается; параметр object подходит
        Assert.Equal("any x", new FormatExpression("{Show(x)}").Eval(person));
        // With a null argument FunctionBinder picks the Item overload, and item?.Title turns the
        // missing title into empty text.
        Assert.Equal("item ", typeof(Person).InvokeMember("Show", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, new FunctionBinder(), person, new object[] { null }));
    }

    [Fact]
    public void Eval_ErrorsOnBadFormatUnknownPropertyAndMethod()
    {
        // An unclosed brace fails in the constructor, before any Eval.
        Assert.Contains("wrong format string", Assert.Throws<Exception>(() => new FormatExpression("{Name")).Message);
        Assert.Throws<NotImplementedException>(() => new FormatExpression("{Nope}").Eval(Ann()));
        Assert.Contains("не определен метод Nope", Assert.Throws<Exception>(() => new FormatExpression("{Name.Nope(1)}").Eval(Ann())).Message);
    }

    [Fact]
    public void Eval_RegisteredFunctions()
    {
        var person = Ann();
        person.Name = "a&b c";
        // A single space counts as empty for nvl, which then returns its argument.
        person.Phone = " ";

        Assert.Equal("pen;pad", new FormatExpression("{Items.Where(Active)=>{Title}{br(;)}}").Eval(person));
        // {.} prints the current element itself.
        Assert.Equal("2;5;1", new FormatExpression("{Items.Select(Count)=>{.}{br(;)}}").Eval(person));
        Assert.Equal("pen 2 pad", new FormatExpression("{Items.First().Title} {Items.First(Active).Count} {Items.Last(Active).Title}").Eval(person));
        // Sum adds Count over all items: 2 + 5 + 1 = 8.
        Assert.Equal("ink 8", new FormatExpression("{Items.ElementAt(1).Title} {Items.Sum(Count)}").Eval(person));
        Assert.Equal("none", new FormatExpression("{Phone.nvl(none)}").Eval(person));
        // HtmlEncode escapes & as &amp;; UrlEncode gives %26 for & and + for the space.
        Assert.Equal("a&amp;b c a%26b+c", new FormatExpression("{Name.HtmlEncode()} {Name.UrlEncode()}").Eval(person));
        // {1} supplies the text Name, and Fexp evaluates it as an expression against the person.
        Assert.Equal("a&b c", FormatExpression.Format("{Fexp({1})}", person, "Name"));
    }
}
