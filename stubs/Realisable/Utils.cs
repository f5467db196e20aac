// Stand-in for the integration host's SDK (Realisable.Utils and Realisable.Utils.DTO): only the
// members the connector and the example call. The host program can't be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Realisable.Utils.DTO
{
    /// <summary>
    /// The settings of a system connector as the host hands them in.
    /// </summary>
    public class SystemConnectorDTO
    {
        public int SystemId { get; set; }

        /// <summary>
        /// Encrypted with Encryption.EncryptString, as the host stores it.
        /// </summary>
        public string ConnectionString { get; set; }

        public string Company { get; set; }
    }
}

namespace Realisable.Utils
{
    /// <summary>
    /// AES encryption of settings; the key is derived from the key string, and the text is Base64
    /// of the IV followed by the cipher text.
    /// </summary>
    public static class Encryption
    {
        public static string EncryptString(string text, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public static string DecryptString(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }

        private static byte[] DeriveKey(string key)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
        }
    }

    public static class ConnectionStringParser
    {
        /// <summary>
        /// "Coid=01;Path=/x" gives {Coid: 01, Path: /x}; a part without '=' throws.
        /// </summary>
        public static Dictionary<string, string> ParseStringIntoTokens(string text)
        {
            var tokens = new Dictionary<string, string>();
            foreach (string part in text.Split(';'))
            {
                if (part.Trim().Length == 0)
                {
                    continue;
                }
                int equals = part.IndexOf('=');
                if (equals < 0)
                {
                    throw new FormatException(string.Format("'{0}' is not a key=value pair.", part));
                }
                tokens[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
            }
            return tokens;
        }
    }

    /// <summary>
    /// Settings come from the process's environment variables.
    /// </summary>
    public static class ConfigurationUtil
    {
        public static bool HasConfigSetting(string name)
        {
            return Environment.GetEnvironmentVariable(name) != null;
        }

        public static string ConfigurationSetting(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }

    public static class Converter
    {
        /// <summary>
        /// An enum takes a name or a number ("2" and "Customers" both give Customers).
        /// </summary>
        public static T ConvertTo<T>(this object value)
        {
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), value.ToString(), true);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class ResourceHelper
    {
        /// <summary>
        /// The stream of the manifest resource whose name ends with name.
        /// </summary>
        public static Stream GetEmbeddedResource(string name, Assembly assembly)
        {
            string resource = assembly.GetManifestResourceNames().First(n => n.EndsWith(name, StringComparison.OrdinalIgnoreCase));
            return assembly.GetManifestResourceStream(resource);
        }
    }
}
