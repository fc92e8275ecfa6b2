/*
 * Checks that the serializer leaves null properties out, round-trips through both text and bytes,
 * writes $type metadata when built with preserveTypeData, and raises SerializationException for
 * malformed input.
 */
using System.Runtime.Serialization;
using IF.Serialization.Json;

namespace IF.Serialization.Json.Tests;

public class JsonSerializerTests
{
    public record Item(string Name, int Count, string? Note);

    [Fact]
    public void Text_and_bytes_round_trip_leaving_nulls_out()
    {
        var serializer = new JsonSerializer();
        var text = serializer.SerializeToString(new Item("a", 2, null));
        // Note is null, so it is absent from the text, and property names keep their declared
        // case.
        Assert.Equal("{\"Name\":\"a\",\"Count\":2}", text);
        Assert.Equal(new Item("a", 2, null), serializer.Deserialize<Item>(text));
        Assert.Equal(new Item("b", 3, "n"), serializer.Deserialize<Item>(serializer.SerializeToBytes(new Item("b", 3, "n"))));
    }

    [Fact]
    public void Type_data_is_kept_when_asked_and_bad_input_is_wrapped()
    {
        var text = new JsonSerializer(preserveTypeData: true).SerializeToString(new Item("a", 1, null));
        Assert.Contains("\"$type\"", text);
        Assert.Throws<SerializationException>(() => new JsonSerializer().Deserialize<Item>("{not json"));
    }
}
