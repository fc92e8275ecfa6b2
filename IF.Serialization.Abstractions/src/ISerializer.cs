using System.Text;

namespace IF.Serialization.Abstractions
{
    /// <summary>
    /// Turns objects into text or bytes and back.
    /// </summary>
    public interface ISerializer
    {
        Encoding Encoding { get; set; }

        T Deserialize<T>(string content);

        T Deserialize<T>(byte[] bytes);

        string SerializeToString(object obj);

        byte[] SerializeToBytes(object obj);
    }
}
