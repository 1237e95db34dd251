using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Saves a card as its definition id and its state, and loads it back with that definition from
/// the card catalogue's resources (null when the id is gone). Targets, aimed column, added
/// abilities and interval clocks are not kept.
/// </summary>
public sealed class CardInstanceConverter : JsonConverter<CardInstance>
{
    public override void WriteJson(JsonWriter writer, CardInstance value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("Id");
        writer.WriteValue(value.Definition.Id);
        writer.WritePropertyName("State");
        serializer.Serialize(writer, value.State);
        writer.WriteEndObject();
    }

    public override CardInstance ReadJson(JsonReader reader, Type objectType, CardInstance existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;
        var json = JObject.Load(reader);
        var id = (string)json["Id"];
        var definition = Resources.LoadAll<CardDefinition>("Cards").FirstOrDefault(d => d.Id == id);
        return definition == null ? null : new CardInstance(json["State"].ToObject<CardState>(serializer), definition);
    }
}
