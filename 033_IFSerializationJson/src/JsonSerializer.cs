using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using IF.Serialization.Abstractions;
using Newtonsoft.Json;

namespace IF.Serialization.Json
{
    /// <summary>
    /// Serializer which uses the Newtonsoft JSON library to do the job.
    /// </summary>
    public class JsonSerializer : ISerializer
    {
        /// <summary>
        /// Configured once in the constructor and reused by every call. The type-name and
        /// null-handling choices are fixed per instance.
        /// </summary>
        private readonly Newtonsoft.Json.JsonSerializer _rawSerializer;

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        /// <value>
        /// The encoding.
        /// </value>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonSerializer"/> class.
        /// </summary>
        /// <param name="preserveTypeData">Set to true to be able to deserialize objects which were serialized using Proto-Buf.NET V2 with DynamicType=true</param>
        public JsonSerializer(bool preserveTypeData = false)
        {
            // http://www.newtonsoft.com/json/help/html/T_Newtonsoft_Json_JsonSerializer.htm
            this._rawSerializer = new Newtonsoft.Json.JsonSerializer
            {
                TypeNameHandling = preserveTypeData ? TypeNameHandling.Objects : TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None,
            };
        }

        /// <summary>
        /// Deserializes the specified JSON string.
        /// </summary>
        /// <typeparam name="T">Type of the serialized object.</typeparam>
        /// <param name="content">The JSON string.</param>
        /// <returns>Deserialized object.</returns>
        public T Deserialize<T>(string content)
        {
            try
            {
                using (var stringReader = new StringReader(content))
                using (var jsonTextReader = new JsonTextReader(stringReader))
                {
                    return this._rawSerializer.Deserialize<T>(jsonTextReader);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null content string rejected by the StringReader,
                // surfaces as SerializationException with the original as inner exception.
                throw new SerializationException("Failed to deserialize object", ex);
            }
        }

        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        /// <param name="obj">The object to be serialized.</param>
        /// <returns>Serialized object.</returns>
        public string SerializeToString(Object obj)
        {
            try
            {
                var sb = new StringBuilder();

                using (var stringWriter = new StringWriter(sb))
                using (JsonWriter jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    this._rawSerializer.Serialize(jsonTextWriter, obj);
                }

                // The string is read only after the writers are disposed, so anything the JSON
                // writer still held has reached the builder.
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new SerializationException("Failed to serialize object", ex);
            }
        }

        /// <summary>
        /// Deserializes the specified bytes.
        /// </summary>
        /// <typeparam name="T">Type of the serialized object.</typeparam>
        /// <param name="bytes">The bytes.</param>
        /// <returns>Deserialized object.</returns>
        public T Deserialize<T>(byte[] bytes)
        {
            // Bytes decode only with the same Encoding that produced them, so both sides must
            // agree on it. A null array throws here, outside the try, so it is not wrapped in a
            // SerializationException.
            var json = this.Encoding.GetString(bytes);
            return this.Deserialize<T>(json);
        }

        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        /// <param name="obj">The object to be serialized.</param>
        /// <returns>Serialized object.</returns>
        public byte[] SerializeToBytes(Object obj)
        {
            // Serialization failures arrive already wrapped. Only the encoding step below can
            // throw unwrapped.
            var json = this.SerializeToString(obj);
            return this.Encoding.GetBytes(json);
        }
    }
}
