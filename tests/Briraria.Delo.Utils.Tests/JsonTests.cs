/*
 * Tests the JSON layer. An entity exposing ordered name/value pairs serializes as an object, and
 * parsed text comes back as dictionaries, lists and long numbers. Quoted strings round-trip
 * through Encode and Decode, and JsonPropsReader builds PropsCollection trees. The entity types
 * above the tests are used here only as serialization input.
 */
using System.Collections;
using Xunit;

namespace Briraria.Delo.Utils.Tests;

public abstract class EntityBase
{
    /// <summary>
    /// Pairs keep insertion order, and the serialized keys follow that order.
    /// </summary>
    protected readonly List<KeyValuePair<string, object>> Values = new();

    protected IEnumerable<KeyValuePair<string, object>> GetEnumerator() => Values;
}

public enum DocKind
{
    Letter = 1,
    Order = 2
}

/// <summary>
/// The long base type lets Large exceed the int range, so the test can check that such enum values
/// are written at full width.
/// </summary>
public enum Volume : long
{
    Large = 5000000000
}

public class Doc_Entity : EntityBase
{
    public Doc_Entity(DateTime date, DocKind kind, List<string> tags, object note)
    {
        Values.Add(new("Date", date));
        Values.Add(new("Kind", kind));
        Values.Add(new("Tags", tags));
        Values.Add(new("Note", note));
    }
}

public class JsonTests
{
    [Fact]
    public void Serialize_WritesCallersEntityThroughEntityConverter()
    {
        var entity = new Doc_Entity(new DateTime(2024, 5, 1, 10, 20, 30), DocKind.Order, new List<string> { "a", "b" }, null);

        // DateTime is written as ISO text without a zone, the enum as its number, the list as an
        // array and null as null.
        Assert.Equal("{\"Date\":\"2024-05-01T10:20:30\",\"Kind\":2,\"Tags\":[\"a\",\"b\"],\"Note\":null}", JsonConverter.Serialize(entity));
        Assert.EndsWith("\"Note\":5000000000}", JsonConverter.Serialize(new Doc_Entity(default, DocKind.Letter, null, Volume.Large)));
    }

    [Fact]
    public void Deserialize_GivesNestedDictionariesAndArrays()
    {
        var dict = JsonConverter.Deserialize<Dictionary<string, object>>("{\"a\":1,\"b\":{\"c\":[1,\"x\"]}}");
        var nested = Assert.IsType<Dictionary<string, object>>(dict["b"]);
        // Numbers come back as long, and an array inside an object comes back as an ArrayList,
        // while a top-level array comes back as object[].
        Assert.Equal(new object[] { 1L, "x" }, ((ArrayList)nested["c"]).ToArray());
        Assert.Equal(1L, dict["a"]);

        var array = Assert.IsType<object[]>(JsonConverter.Deserialize<object>("[{\"k\":\"v\"},[2]]"));
        Assert.Equal("v", Assert.IsType<Dictionary<string, object>>(array[0])["k"]);
        Assert.Equal(new object[] { 2L }, array[1]);

        // A bare scalar requested as an array comes back wrapped in a one-element array.
        Assert.Equal(new[] { 5 }, JsonConverter.Deserialize<int[]>("5"));
    }

    [Fact]
    public void EncodeAndDecode_RoundTripQuotes()
    {
        var encoded = JsonConverter.Encode("say \"hi\"");

        Assert.Equal("\"say \\\"hi\\\"\"", encoded);
        Assert.Equal("say \"hi\"", JsonConverter.Decode(encoded));
    }

    [Fact]
    public void JsonPropsReader_ReadsNestedCollectionsAndArrays()
    {
        var props = new JsonPropsReader(new StringReader("{\"name\":\"n\",\"inner\":{\"x\":\"y\"},\"list\":[1,{\"z\":\"w\"}]}")).Read();

        Assert.Equal("n", props.GetString("name"));
        // Nested objects become PropsCollection, arrays become object[] with the same mapping for
        // their elements, and a missing key reads as null through IDictionary.
        Assert.Equal("y", Assert.IsType<PropsCollection>(((IDictionary)props)["inner"]).GetString("x"));
        var list = Assert.IsType<object[]>(((IDictionary)props)["list"]);
        Assert.Equal("w", Assert.IsType<PropsCollection>(list[1]).GetString("z"));
        Assert.Null(((IDictionary)props)["missing"]);
        ((IDictionary)props)["name"] = "m";
        Assert.Equal(("m", 3), (props.GetString("name"), props.Count));

        var array = new JsonPropsReader(new StringReader("[{\"a\":\"b\"},3]")).ReadArray();
        Assert.Equal("b", Assert.IsType<PropsCollection>(array[0]).GetString("a"));
        // ReadArray parses a top-level array with the same element mapping, and numbers become
        // long.
        Assert.Equal(3L, array[1]);
    }
}
