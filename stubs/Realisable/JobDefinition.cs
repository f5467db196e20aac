// Stand-in for the integration host's SDK (Realisable.JobDefinition): only the members the
// connector and the example use.
using System.Collections.Generic;
using Realisable.Utils;

namespace Realisable.JobDefinition
{
    public class TransformDefinition
    {
        public string TransformId { get; set; }

        public TransformOptions Options { get; } = new TransformOptions();
    }

    /// <summary>
    /// The options of a transform, by key.
    /// </summary>
    public class TransformOptions : Dictionary<string, string>
    {
        public string GetProperty(string key)
        {
            string value;
            TryGetValue(key, out value);
            return value;
        }

        public T GetProperty<T>(string key)
        {
            return GetProperty(key).ConvertTo<T>();
        }
    }
}
