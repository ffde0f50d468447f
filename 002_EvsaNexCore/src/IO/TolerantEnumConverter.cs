using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvsaNex.Core.IO;

/// <summary>
/// Writes enums by name and reads them back by name or number. A name this build does not know
/// becomes the member that the enum's <see cref="UnknownEnumValueAttribute"/> names; an enum
/// without one refuses it like the standard converter.
/// </summary>
public sealed class TolerantEnumConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) => typeToConvert.IsEnum;

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(EnumConverter<>).MakeGenericType(typeToConvert))!;

    private sealed class EnumConverter<T> : JsonConverter<T> where T : struct, Enum
    {
        private static readonly T? Unknown =
            typeof(T).GetCustomAttribute<UnknownEnumValueAttribute>()?.Value is T value ? value : null;

        private static readonly bool IsFlags = typeof(T).IsDefined(typeof(FlagsAttribute), false);

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    return FromName(reader.GetString()!);
                case JsonTokenType.Number when reader.TryGetInt64(out long number):
                    var read = (T)Enum.ToObject(typeof(T), number);
                    return Enum.IsDefined(read) || IsFlags || Unknown is null ? read : Unknown.Value;
                default:
                    throw new JsonException($"A {typeof(T).Name} value was expected, not {reader.TokenType}.");
            }
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToString());

        public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            FromName(reader.GetString()!);

        public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            writer.WritePropertyName(value.ToString());

        private static T FromName(string name)
        {
            // A number written as text parses too, so it is held to the defined members like a name.
            if (Enum.TryParse(name, ignoreCase: true, out T value) && (Enum.IsDefined(value) || IsFlags))
                return value;
            return Unknown ?? throw new JsonException($"'{name}' is not a {typeof(T).Name} value.");
        }
    }
}
