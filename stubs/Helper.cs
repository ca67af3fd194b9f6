// Stand-in for the maker's helper library RA.IO.Helper, which cannot be had: only the members that
// StorageConnection.SQL calls, written from its callers on the framework's own classes.
namespace RA.IO.Helper
{
   public static class Application
   {
      /// <summary>
      /// The running application's own base directory, ending with a directory separator.
      /// </summary>
      public static string ApplicationConfigFolder
      {
         get { return System.AppContext.BaseDirectory; }
      }
   }

   public static class XMLHelper
   {
      public static string SerializeObject(object obj)
      {
         using (System.IO.StringWriter writer = new System.IO.StringWriter())
         {
            new System.Xml.Serialization.XmlSerializer(obj.GetType()).Serialize(writer, obj);
            return writer.ToString();
         }
      }

      public static T DeserializeObject<T>(string xml)
      {
         using (System.IO.StringReader reader = new System.IO.StringReader(xml))
            return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
      }
   }

   /// <summary>
   /// AES under a built-in default key; the text it gives is Base64 of a random IV and the cipher text.
   /// </summary>
   public static class Encryption
   {
      static readonly byte[] defaultKey = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("RA.IO.Helper.Encryption default key"));

      public static string DefaultEncript(string text)
      {
         using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
         {
            aes.Key = defaultKey;
            byte[] iv = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
            byte[] cipher = aes.EncryptCbc(System.Text.Encoding.UTF8.GetBytes(text), iv);
            byte[] res = new byte[iv.Length + cipher.Length];
            iv.CopyTo(res, 0);
            cipher.CopyTo(res, iv.Length);
            return System.Convert.ToBase64String(res);
         }
      }

      public static string DefaultDecrypt(string text)
      {
         byte[] data = System.Convert.FromBase64String(text);
         using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
         {
            aes.Key = defaultKey;
            return System.Text.Encoding.UTF8.GetString(aes.DecryptCbc(new System.ReadOnlySpan<byte>(data, 16, data.Length - 16), new System.ReadOnlySpan<byte>(data, 0, 16)));
         }
      }
   }

   /// <summary>
   /// Keeps the fields of a [Serializable] class, leaving out the [NonSerialized] ones.
   /// </summary>
   public static class Serializer
   {
      public static byte[] Serialize(object obj)
      {
         using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
         {
            new System.Runtime.Serialization.DataContractSerializer(obj.GetType()).WriteObject(ms, obj);
            return ms.ToArray();
         }
      }

      public static T DeSeriallize<T>(byte[] data)
      {
         using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
            return (T)new System.Runtime.Serialization.DataContractSerializer(typeof(T)).ReadObject(ms);
      }
   }
}

namespace RA.IO.Helper.Compressors
{
   /// <summary>
   /// GZip; Extract throws on bytes that are not compressed.
   /// </summary>
   public static class Zip
   {
      public static byte[] Compress(byte[] data)
      {
         using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
         {
            using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
               zip.Write(data, 0, data.Length);
            return ms.ToArray();
         }
      }

      public static byte[] Extract(byte[] data)
      {
         using (System.IO.MemoryStream res = new System.IO.MemoryStream())
         {
            using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(data), System.IO.Compression.CompressionMode.Decompress))
               zip.CopyTo(res);
            return res.ToArray();
         }
      }
   }
}
