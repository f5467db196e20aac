// Stand-in for the integration host's SDK (Realisable.Connectors): the metadata documents the
// host reads from a connector's metadata XML, and the interfaces the meta extenders implement.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Realisable.JobDefinition;
using Realisable.Utils.DTO;

namespace Realisable.Connectors
{
    public class SystemImport
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class FieldAttributes
    {
        public string Id { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// One record (view) of an import with its fields.
    /// </summary>
    public class RecordAttributes
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public List<FieldAttributes> Fields { get; } = new List<FieldAttributes>();
    }

    public class ReaderOption
    {
    }

    /// <summary>
    /// The imports a connector offers; the indexer gives an import's records.
    /// </summary>
    public class MetaDataDocument : IEnumerable<SystemImport>
    {
        private readonly List<SystemImport> _imports = new List<SystemImport>();
        private readonly Dictionary<string, List<RecordAttributes>> _records = new Dictionary<string, List<RecordAttributes>>();

        /// <summary>
        /// Reads push metadata: IMPORTS/IMPORT(id, name)/VIEWS/VIEW(id, parentid)/FIELD(id).
        /// </summary>
        public MetaDataDocument(XmlDocument document)
        {
            foreach (XmlElement import in document.SelectNodes("/IMPORTS/IMPORT"))
            {
                List<RecordAttributes> records = Add(import.GetAttribute("id"), import.GetAttribute("name"));
                foreach (XmlElement view in import.SelectNodes("VIEWS/VIEW"))
                {
                    records.Add(NewRecord(view.GetAttribute("id"), view.GetAttribute("parentid"), view.SelectNodes("FIELD/@id")));
                }
            }
        }

        internal MetaDataDocument()
        {
        }

        public List<RecordAttributes> this[string importId]
        {
            get
            {
                List<RecordAttributes> records;
                return _records.TryGetValue(importId, out records) ? records : new List<RecordAttributes>();
            }
        }

        internal List<RecordAttributes> Add(string id, string name)
        {
            _imports.Add(new SystemImport { Id = id, Name = name });
            _records[id] = new List<RecordAttributes>();
            return _records[id];
        }

        internal static RecordAttributes NewRecord(string id, string parentId, XmlNodeList fieldIds)
        {
            var record = new RecordAttributes { Id = id, ParentId = parentId };
            foreach (XmlNode fieldId in fieldIds)
            {
                record.Fields.Add(new FieldAttributes { Id = fieldId.Value });
            }
            return record;
        }

        public IEnumerator<SystemImport> GetEnumerator()
        {
            return _imports.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class PullConnectorMetaGatherer
    {
        /// <summary>
        /// Reads pull metadata: MetaData/DataType(name)/Record(name)/Field(name); each DataType is
        /// an import.
        /// </summary>
        public static MetaDataDocument RetrieveMetaDocument(XmlDocument document)
        {
            var metaDocument = new MetaDataDocument();
            foreach (XmlElement dataType in document.SelectNodes("/MetaData/DataType"))
            {
                List<RecordAttributes> records = metaDocument.Add(dataType.GetAttribute("name"), dataType.GetAttribute("name"));
                foreach (XmlElement record in dataType.SelectNodes("Record"))
                {
                    records.Add(MetaDataDocument.NewRecord(record.GetAttribute("name"), string.Empty, record.SelectNodes("Field/@name")));
                }
            }
            return metaDocument;
        }
    }

    /// <summary>
    /// What the host asks of a connector's metadata.
    /// </summary>
    public interface ICustomMetaExtender
    {
        Bitmap ConnectorBitmap { get; }

        SystemConnectorDTO ConnectorSettings { get; set; }

        List<string> CustomFieldAttributes { get; }

        List<string> CustomRecordAttributes { get; }

        string ImportType { get; set; }

        MetaDataDocument MetaDataDocument { get; }

        List<SystemImport> PermittedImports { get; }

        string PrettifiedConnectorName(string language);
    }

    /// <summary>
    /// What the host asks of a pull connector's settings.
    /// </summary>
    public interface ICustomReader
    {
        IList<ReaderOption> GetReaderOptions(string language);

        void ValidateSettings(TransformDefinition transformDefinition, IList<ReaderOption> options, string[] optionValues);
    }
}
