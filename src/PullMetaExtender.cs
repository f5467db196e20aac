/*
 * Supplies the connector's metadata, logo and list of permitted imports. Setting ConnectorSettings
 * loads the metadata XML through a new client and converts it into a MetaDataDocument, and
 * ValidateSettings reloads it. Setting ImportType then fills in blank field descriptions for that
 * import's records, splitting each field id into words. _updateFlag records which import and
 * record pairs are already done, and it is reset whenever the document is reloaded.
 * ConnectorSettings must be set before ImportType or PermittedImports is used.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Realisable.Connectors;
using Realisable.JobDefinition;
using Realisable.Utils;
using Realisable.Utils.DTO;
using System.Drawing;
using System.Text;

namespace ObviNo.Connectors45.DBF
{
    public class PullMetaExtender : ICustomMetaExtender, ICustomReader
    {
        /// <summary>
        /// Keys take the form "importId-recordId". Once a pair is flagged, later ImportType sets
        /// skip its fields.
        /// </summary>
        private Dictionary<string, bool> _updateFlag = new Dictionary<string, bool>();

        private SystemConnectorDTO _connectorSettings;
        private MetaDataDocument _metaDocument;
        private string _currentImportId;

        private Client _client;

        #region ICustomMetaExtender Members

        public Bitmap ConnectorBitmap
        {
            get
            {
                // A new Bitmap is built from the embedded resource on every get.
                return
                   new Bitmap(ResourceHelper.GetEmbeddedResource("ProLogoPull-lrg.bmp", this.GetType().Assembly));
            }
        }

        public SystemConnectorDTO ConnectorSettings
        {
            get
            {
                return _connectorSettings;
            }
            set
            {
                // Metadata is reloaded only on the first set or when SystemId changes. Setting the
                // same system again keeps the cached document and flags. A null value throws at
                // value.SystemId. The settings are kept only once their document is loaded, so a
                // failed load is tried again.
                if (_connectorSettings == null || _connectorSettings.SystemId != value.SystemId)
                {
                    _updateFlag = new Dictionary<string, bool>();

                    OpenConnection(value);
                    var metadoc = _client.XmlDocumentPullMetaData();
                    CloseConnection();

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(metadoc);
                    _metaDocument = PullConnectorMetaGatherer.RetrieveMetaDocument(doc);
                    _connectorSettings = value;
                }
            }
        }


        public List<string> CustomFieldAttributes
        {
            get { return new List<string>(); }
        }

        public List<string> CustomRecordAttributes
        {
            get { return new List<string>(); }
        }

        public string ImportType
        {
            get
            {
                return _currentImportId;
            }
            set
            {
                _currentImportId = value;

              

                // The metadata document is indexed by import id to get that import's record
                // definitions.
                foreach (RecordAttributes recordAttributes in _metaDocument[_currentImportId])
                {
                    string key = _currentImportId + "-" + recordAttributes.Id;
                    
                    if ((_updateFlag.ContainsKey(key) == false) || (_updateFlag[key] == false))
                    {
                        var fields = recordAttributes.Fields;
                        foreach (FieldAttributes fieldAttributes in fields)
                        {
                            // Only blank descriptions are filled, so descriptions already in the
                            // metadata are kept.
                            if (string.IsNullOrEmpty(fieldAttributes.Description))
                            {
                                StringBuilder builder = new StringBuilder();
                                // A space is inserted where a lower-case letter is followed by an
                                // upper-case one. For example, "CustNo" becomes "Cust No", while
                                // "ARCUST" and "custno" stay the same. Because previous starts as
                                // '\0', the result never begins with a space.
                                char previous = '\0';
                                foreach (char c in fieldAttributes.Id)
                                {
                                    if (char.IsUpper(c) && char.IsLower(previous))
                                    {
                                        builder.Append(' ');
                                    }
                                    builder.Append(c);

                                    previous = c;
                                }
                                fieldAttributes.Description = builder.ToString();
                            }
                        }

	                    // The pair is flagged only after all of its fields have been processed.
	                    _updateFlag.Add(key, true);

                    }



                    
                }
            }
        }

        public MetaDataDocument MetaDataDocument
        {
            get
            {
                return _metaDocument;
            }
        }

        #endregion

        #region IReader Members

        public List<SystemImport> PermittedImports
        {
            get
            {
                TraceWriter.Write("PermittedImports - GET");

                if (_connectorSettings == null)
                {
                    throw new InvalidOperationException("SystemConnector has not been set.");
                }

                // The caller gets a new list of the document's imports, so changing that list does
                // not change the document.
                return new List<SystemImport>(_metaDocument);
            }
        }

        public string PrettifiedConnectorName(string language)
        {
            // The same name is returned whatever language is asked for.
            return "Sage Pro DBF Connector";
        }

        public IList<ReaderOption> GetReaderOptions(string language)
        {
            IList<ReaderOption> readOP = new List<ReaderOption>();
            
            //NOTE: No custom options for our Reader.

            return readOP;
        }

        /// <summary>
        /// Ignores its arguments and reloads metadata from the current settings. The flags start
        /// empty again, so the reloaded document's records are described on the next set.
        /// </summary>
        public void ValidateSettings(Realisable.JobDefinition.TransformDefinition transformDefinition, IList<ReaderOption> options, string[] optionValues)
        {
            _updateFlag = new Dictionary<string, bool>();
            OpenConnection(_connectorSettings);
            var metadoc = _client.XmlDocumentPullMetaData();
            CloseConnection();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(metadoc);
            _metaDocument = PullConnectorMetaGatherer.RetrieveMetaDocument(doc);
        }

        private void OpenConnection(SystemConnectorDTO system)
        {
            // Each open creates a new client for the given settings. CloseConnection has no body,
            // so that client is simply replaced on the next open.
            _client = new Client(system);
        }

        private void CloseConnection()
        {
        }
        #endregion
    }
}
