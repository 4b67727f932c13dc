/*
 * Serializes and deserializes JSON with one shared option set, which the static constructor builds
 * once before first use. Reading ignores property-name case and writing uses camelCase. Enums
 * travel as their names, and TextDocumentOperationJsonConverter handles its own type.
 */
using Esir.Core.Printer;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Esir.Core;

public class EsirJsonSerializer
{
	#region Constructor
	static EsirJsonSerializer()
	{
		_JsonSerializerOptions = new JsonSerializerOptions()
		{
			PropertyNameCaseInsensitive = true,
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase
		};

		_JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
		_JsonSerializerOptions.Converters.Add(new TextDocumentOperationJsonConverter());
	}
	#endregion
	#region Private Fields
	private static JsonSerializerOptions _JsonSerializerOptions;
	#endregion
	#region Public Static Methods
	public static T Deserialize<T>(string json)
	{
		// Input of the JSON literal null yields default(T) rather than throwing.
		var value = JsonSerializer.Deserialize<T>(json, _JsonSerializerOptions);
		return value;
	}

	public static string Serialize<T>(T obj)
	{
		var json = JsonSerializer.Serialize(obj, _JsonSerializerOptions);
		return json;
	}
	#endregion
}
