#region Header
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml;
using Realisable.Utils;
using Realisable.Utils.DTO;
using Realisable.Connectors;
using Realisable.Resources;
#endregion

namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// Meta data extender for pushing data into this system. Supplies the 
    /// Administrator with a definition of what fields should be put in to the 
    /// mapping transformation; as well as relationships and mandatory fields.
    /// </summary>
    public class PushMetaExtender : ICustomMetaExtender
    {
        #region Fields

        private Client _client;
        private SystemConnectorDTO _connectorSettings;
        private MetaDataDocument _metaDocument;
        private string _currentImportId;
        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PushMetaExtender"/> 
        /// class.
        /// </summary>
        public PushMetaExtender() { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the connector bitmap which is displayed in the admin tool.
        /// </summary>
        public Bitmap ConnectorBitmap
        {
            get
            {
                return
                    new Bitmap(
                        ResourceHelper.GetEmbeddedResource(
                            "ProLogoPush-lrg.bmp", GetType().Assembly));
            }
        }

        /// <summary>
        /// Sets the connection to use to get the meta data.
        /// </summary>
        public SystemConnectorDTO ConnectorSettings
        {
            get
            {
                return _connectorSettings;
            }
            set
            {
                // The metadata is loaded only when the system id changes. Setting the same system
                // again keeps the cached document, and a null value throws. The settings are kept
                // only once their document is loaded, so a failed load is tried again.
                if (_connectorSettings == null ||
                    _connectorSettings.SystemId != value.SystemId)
                {
                    OpenConnection(value);

                    // The connection is opened only long enough to fetch the metadata XML.
                    string xml = _client.XmlDocumentPushMetaData();
                    CloseConnection();

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(xml);
                    _metaDocument = new MetaDataDocument(xmlDocument);
                    _connectorSettings = value;
                }
            }
        }

        /// <summary>
        /// Gets the custom field attributes for the connector.
        /// </summary>
        public List<string> CustomFieldAttributes
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Gets the custom record attributes for the connector.
        /// </summary>
        public List<string> CustomRecordAttributes
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Sets the current import type, so that it's description is loaded.
        /// </summary>
        public string ImportType
        {
            get { return _currentImportId; }
            set
            {
                _currentImportId = value;

                // This indexer requires ConnectorSettings to have been set first, or _metaDocument
                // is null.
                foreach (RecordAttributes recordAttribute in _metaDocument[_currentImportId])
                {
                    string key = _currentImportId + "-" + recordAttribute.Id;

                    List<FieldAttributes> fields = recordAttribute.Fields;
                    foreach (FieldAttributes fieldAttribute in fields)
                    {
                        if (string.IsNullOrEmpty(fieldAttribute.Description))
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            char prevChar = '\0';
                            foreach (char c in fieldAttribute.Id)
                            {
                                // Fields with no description get one from the id by splitting
                                // camel case, for example "shipToName" becomes "ship To Name".
                                // Runs of capitals are not split.
                                if (char.IsLower(prevChar) && char.IsUpper(c))
                                    stringBuilder.Append(' ');
                                stringBuilder.Append(c);
                                prevChar = c;
                            }
                            fieldAttribute.Description = stringBuilder.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the meta data document which describes the field for this 
        /// connector.
        /// </summary>
        public MetaDataDocument MetaDataDocument
        {
            get { return _metaDocument; }
        }

        /// <summary>
        /// Gets the list of permitted system imports.
        /// </summary>
        public List<SystemImport> PermittedImports
        {
            get
            {
                // The check is on the settings, but the list comes from the metadata document
                // loaded when those settings were assigned.
                if (_connectorSettings == null)
                    throw new InvalidOperationException("SystemConnector has " +
                        "not been set.");

                List<SystemImport> retVal = new List<SystemImport>(_metaDocument);
                return retVal;
            }
        }
        #endregion

        /// <summary>
        /// Returns a pretty user friendly string name for this connector.
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public string PrettifiedConnectorName(string language)
        {
            return "Sage Pro DBF Connector";
        }

        /// <summary>
        /// Opens the connection to the system.
        /// </summary>
        /// <param name="system">The system connection settings to use.</param>
        private void OpenConnection(SystemConnectorDTO system)
        {
            _client = new Client(system);
        }

        /// <summary>
        /// Close the connection.
        /// </summary>
        private void CloseConnection()
        {
        }
    }
}
