// Stand-in for Microsoft.SPOT.Reflection (the Micro Framework's binary serializer): BinaryFormatter does the work.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.SPOT
{
    public static class Reflection
    {
        /// <summary>
        /// Ignores t, unlike the Micro Framework, which serializes by that type.
        /// </summary>
        public static byte[] Serialize(object o, Type t)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, o);
                return stream.ToArray();
            }
        }

        public static object Deserialize(byte[] v, Type t)
        {
            using (var stream = new MemoryStream(v))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
