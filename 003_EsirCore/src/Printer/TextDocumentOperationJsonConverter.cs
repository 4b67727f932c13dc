/*
 * Serialises document operations polymorphically as a wrapper object with two properties:
 * OperationType, the runtime class name, and OperationValue, the operation's own JSON. Reading
 * reverses this by mapping the type name to a concrete class and deserialising the value as that
 * class. Both sides must agree on property order and on the exact class names recognised.
 */
namespace Esir.Core.Printer
{
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Esir.Core.Printer.Documents;

    public class TextDocumentOperationJsonConverter : JsonConverter<TextDocumentOperation>
    {
        /// <summary>
        /// Accepts the base type and every derived type, so values typed as either one are routed
        /// through this converter.
        /// </summary>
        public override bool CanConvert(Type typeToConvert)
        {
            return typeof(TextDocumentOperation).IsAssignableFrom(typeToConvert);
        }

        public override TextDocumentOperation? Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new JsonException();
            }

            // Stays null until an OperationValue is read, so an empty object {} returns null.
            TextDocumentOperation? readOperation = null;

            // Each pass consumes one OperationType/OperationValue pair. After the value, the next
            // token should be the wrapper's EndObject, which returns the result.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return readOperation;
                }

                // Get the key.
                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    throw new JsonException(
                        $"Unexpected token type. Expected: {JsonTokenType.PropertyName}, found: {reader.TokenType}");
                }

                string? propertyName = reader.GetString();
                // The order is fixed: OperationType must come first, so a wrapper that starts with
                // OperationValue is rejected.
                if (propertyName != "OperationType")
                {
                    throw new JsonException("Unexpected token value. Expected: OperationType, found: " + propertyName);
                }

                // Steps onto the type string and then past it to the next property name; the type
                // token itself is read as a string without a type check.
                reader.Read();
                string operationType = reader.GetString();
                reader.Read();

                // Get the key.
                if (reader.TokenType != JsonTokenType.PropertyName)
                {
                    throw new JsonException(
                        $"Unexpected token type. Expected: {JsonTokenType.PropertyName}, found: {reader.TokenType}");
                }

                propertyName = reader.GetString();
                if (propertyName != "OperationValue")
                {
                    throw new JsonException("Unexpected token value. Expected: OperationValue, found: " + propertyName);
                }

                // Positions the reader on the value's first token, which is where Deserialize
                // expects to start.
                reader.Read();

                if (operationType == "PrintLineOperation")
                {
                    // These nested calls pass no options, so the value is read with default
                    // serializer settings, matching how Write produces it.
                    readOperation = JsonSerializer.Deserialize<PrintLineOperation>(ref reader);
                }
                else if (operationType == "PrintDividerOperation")
                {
                    readOperation = JsonSerializer.Deserialize<PrintDividerOperation>(ref reader);
                }
                else if (operationType == "PrintLogoOperation")
                {
                    readOperation = JsonSerializer.Deserialize<PrintLogoOperation>(ref reader);
                }
                else if (operationType == "LineFeedOperation")
                {
                    readOperation = JsonSerializer.Deserialize<LineFeedOperation>(ref reader);
                }
                else if (operationType == "SelectNormalModeOperation")
                {
                    readOperation = JsonSerializer.Deserialize<SelectNormalModeOperation>(ref reader);
                }
                else if (operationType == "SelectCondensedModeOperation")
                {
                    readOperation = JsonSerializer.Deserialize<SelectCondensedModeOperation>(ref reader);
                }
                else if (operationType == "CutOperation")
                {
                    readOperation = JsonSerializer.Deserialize<CutOperation>(ref reader);
                }
                else if (operationType == "EjectOperation")
                {
                    readOperation = JsonSerializer.Deserialize<EjectOperation>(ref reader);
                }
                else if (operationType == "CashDrawerKickOutOperation")
                {
                    readOperation = JsonSerializer.Deserialize<CashDrawerKickOutOperation>(ref reader);
                }
                else if (operationType == "PrintQRCodeOperation")
                {
                    readOperation = JsonSerializer.Deserialize<PrintQRCodeOperation>(ref reader);
                }
                else if (operationType == "PrintImageOperation")
                {
                    readOperation = JsonSerializer.Deserialize<PrintImageOperation>(ref reader);
                }
                else if (operationType == "PrintBytesQRCodeOperation")
                {
                    readOperation = JsonSerializer.Deserialize<PrintBytesQRCodeOperation>(ref reader);
                }
                else
                {
                    // Write emits any class name, but only the names listed above can be read
                    // back, so a new operation class needs its own branch here.
                    throw new JsonException("Operation type " + operationType + " not implemented");
                }
            }

            // Reached only when the input ends before the wrapper's closing brace.
            throw new JsonException();
        }

        public override void Write(
            Utf8JsonWriter writer,
            TextDocumentOperation value,
            JsonSerializerOptions options)
        {
            if (value == null)
            {
                throw new JsonException("Value cannot be null");
            }

            writer.WriteStartObject();

            // Writes the runtime class name, for example "CutOperation" for a CutOperation held as
            // the base type, which Read maps back to the same class.
            string operationType = value.GetType().Name;
            writer.WritePropertyName("OperationType");
            writer.WriteStringValue(operationType);

            writer.WritePropertyName("OperationValue");
            // Serialising with the runtime type writes the derived class's properties. No options
            // are passed, so default serializer settings apply, as on the read side.
            JsonSerializer.Serialize(writer, value, value.GetType());

            writer.WriteEndObject();
        }
    }
}
