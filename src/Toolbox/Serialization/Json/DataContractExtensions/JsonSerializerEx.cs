using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;

namespace GarteRia.Toolbox.Serialization.Json.DataContractExtensions
{
    /// <summary>
    /// Provides extension method about the JSON-Shape serialization by DataContractJsonSerializer.
    /// </summary>
    public static class JsonSerializerEx
    {
        /// <summary>
        /// Converts a specified object to a string (JSON format) by the DataContractJsonSerializer.
        /// </summary>
        /// <param name="serializer">A DataContractJsonSerializer instance used for conversion.</param>
        /// <param name="graph">An object for conversion.</param>
        /// <returns>JSON-Shape string.</returns>
        public static string ToJson(this DataContractJsonSerializer serializer, object graph)
        {
            // The serializer writes into a growable buffer that is disposed here; nothing leaks to
            // the caller but the resulting string.
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, graph);

                // ToArray copies only the written bytes, not the spare capacity of the buffer, so
                // no trailing zero bytes appear in the text.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Converts a specified string (JSON format) to an object of determined type by the DataContractJsonSerializer.
        /// </summary>
        /// <param name="serializer">A DataContractJsonSerializer instance used for conversion.</param>
        /// <param name="json">JSON-Shape string.</param>
        /// <returns>An instance of specified type.</returns>
        /// <exception cref="SerializationException">The specified type is not serializable.</exception>
        /// <exception cref="ArgumentException">Conversion failed.</exception>
        public static object FromJson(this DataContractJsonSerializer serializer, string json)
        {
            // The JSON text is encoded as UTF-8 before parsing; a null json throws before any
            // reading starts.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Converts a specified object to a string (JSON format).
        /// </summary>
        /// <param name="graph">An object for conversion.</param>
        /// <returns>JSON-Shape string.</returns>
        public static string ToJson(object graph)
        {
            // The contract comes from the runtime type of graph, not a declared type, so a null
            // graph throws NullReferenceException here.
            return ToJson(new DataContractJsonSerializer(graph.GetType()), graph);
        }

        /// <summary>
        /// Converts a specified string (JSON format) to an object of determined type.
        /// </summary>
        /// <param name="t">Specifies a type of the object to convert.</param>
        /// <param name="json">JSON-Shape string.</param>
        /// <returns>An instance of specified type.</returns>
        /// <exception cref="SerializationException">The specified type is not serializable.</exception>
        /// <exception cref="ArgumentException">Conversion failed.</exception>
        public static object FromJson(Type t, string json)
        {
            return FromJson(new DataContractJsonSerializer(t), json);
        }

        /// <summary>
        /// Converts a specified string (JSON format) to an object of T type.
        /// </summary>
        /// <typeparam name="T">Type of the object to convert.</typeparam>
        /// <param name="json">JSON-Shape string.</param>
        /// <returns>An instance of T type.</returns>
        /// <exception cref="SerializationException">The specified type is not serializable.</exception>
        /// <exception cref="ArgumentException">Conversion failed.</exception>
        public static object FromJson<T>(string json)
        {
            // Returns object, not T; callers still cast the result, as GetConstraintsOrNull does
            // with "as".
            return FromJson(new DataContractJsonSerializer(typeof(T)), json);
        }
    }
}
