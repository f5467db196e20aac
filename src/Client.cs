using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ObviNo.Connectors45.DBF;
using Realisable.Data.Transform;
using Realisable.Utils;
using Realisable.Utils.DTO;

namespace ObviNo.Connectors45.DBF
{
    public class Client
    {
        #region Class variables
        private string _connectionString;
        private string _companyId;
        private string _uncPath;
        private List<DBFTable> _DBFTablesList;
        private static readonly object _sonoLock = new object();

        /// <summary>
        /// Built on first use and then cached until the next Connect; calling this before Connect
        /// queries with no connection string.
        /// </summary>
        public List<DBFTable> DataDictionary
        {
            get
            {
                if (_DBFTablesList == null)
                {
                    _DBFTablesList = BuildDataDictionary();
                }
                return _DBFTablesList;
            }
        }
        #endregion

        /* Public Methods */
        #region Constructors

        /// <summary>
        /// Default constructor. This constructor does not connect.
        /// </summary>
        public Client()
        {
            TraceWriter.Write("Client()");
            // Do not connect.
        }

        /// <summary>
        /// Constructor connecting with both a Connection String for the database and a Company ID.
        /// </summary>
        /// <param name="system">A SystemConnectorDTO containinig both the Connection String (Encrypted) and Company ID.</param>
        public Client(SystemConnectorDTO system)
        {
            Connect(system);
        }

        #endregion

        #region Connect methods

        /// <summary>
        /// Connect to the database setting local class variables.
        /// </summary>
        /// <param name="connectorSettings">A SystemConnectorDTO containing the Connection String (encrypted) and Company ID</param>
        public void Connect(SystemConnectorDTO connectorSettings)
        {
            TraceWriter.Write("Connect(SystemConnectorDTO)", "Connect");
            Connect(connectorSettings.ConnectionString, connectorSettings.Company); // Call overridden Connect method
        }

        /// <summary>
        /// Connect to the database.
        /// </summary>
        /// <param name="connectionString">Connection String (Encrypted).</param>
        /// <param name="company">The Company ID.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.Exception"></exception>
        public void Connect(string connectionString, string company)
        {
            TraceWriter.Write(String.Format("Connect(***, {0})", company), "Connect");
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException("Connection String must be set for this System Connector.");
            if (string.IsNullOrEmpty(company))
                throw new ArgumentNullException("Company Id must be set for this System Connector.");
            // The stored connection string is encrypted and only the decrypted form is kept; an
            // empty key is passed for the decryption.
            _connectionString = Encryption.DecryptString(connectionString, String.Empty);

            // The Company field is no longer just the CompanyID; it can contain a UNC path in addition.
            Dictionary<string, string> tokens = new Dictionary<string, string>();
            try
            {
                // The Company field is expected to be a key/value string with both a Coid and a
                // Path entry; any parse failure is rethrown with the raw field value in the
                // message.
                tokens = ConnectionStringParser.ParseStringIntoTokens(company);  // This will fail if there's no field.
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Unable to parse Company Id field ({0}): {1}", company, ex.Message));
            }
            // Both keys are required. They supply the company suffix for file names and the UNC
            // root that replaces the stored drive.
            if (!tokens.ContainsKey("Coid"))
                throw new ArgumentNullException("Company Id field does not have value for key 'Coid'");
            if (!tokens.ContainsKey("Path"))
                throw new ArgumentNullException("Company Id field does not have value for key 'Path'");

            _companyId = tokens["Coid"];    // Get the Company Id and set it
            _uncPath = tokens["Path"];      // Get the UNC Path and set it
            _DBFTablesList = null;          // The next use builds this company's dictionary
        }
        #endregion

        #region File layout #region

        /// <summary>
        /// Build the Data Dictionary using a call to the database.
        /// </summary>
        /// <returns>A list of all tables and all their fields in this Pro company.</returns>
        private List<DBFTable> BuildDataDictionary()
        {
            TraceWriter.Write("BuildDataDictionary()", "BuildDataDictionary");
            List<DBFTable> dataDictionaryTablesList = new List<DBFTable>();
            DataTable results = BuildDataDictionaryDataTable();
            if (results.Rows.Count > 0)
            {
                foreach (DataRow row in results.Rows)   // Tablid, cdosdbf, Fldsid, descrip, dtype
                {
                    #region Get values
                    // Table and field names are lower-cased here, so every lookup against the
                    // dictionary has to lower-case its key as well.
                    string tableName = row["Tablid"].ToString().ToLower().Trim();
                    string proTablePath = row["cdosdbf"].ToString().Trim();                         // e.g., V:\Prodata\ICI1\ICILOC.
                    // The root comes from the path itself; a stored path with no drive or UNC root
                    // has none, and the whole path then goes under the UNC path.
                    string proTableRootPath = Path.GetPathRoot(proTablePath);                       //       V:\ (Compare with Base Company [BBDAT\ICILOC.])
                    string fieldName = row["Fldsid"].ToString().ToLower().Trim();
                    string fieldDescription = row["descrip"].ToString().ToLower().Trim();
                    string fieldType = row["dtype"].ToString().Trim();

                    // Normalize the UNC root path
                    if (!string.IsNullOrEmpty(_uncPath))
                    {
                        // Appends a trailing backslash so the root swap below joins cleanly; the
                        // check runs on every row but only changes the path once, since later rows
                        // already end in a backslash.
                        if (_uncPath.Substring(_uncPath.Length - 1) != @"\")
                            _uncPath += @"\";
                    }

                    // Build the full path to the table file
                    proTablePath = string.Format(@"{0}{1}{2}.dbf",
                        _uncPath + proTablePath.Substring(proTableRootPath?.Length ?? 0), // Replace DBase locations with UNC path.
                        tableName,                                               // Add table name (to the path).
                        _companyId);                                             // e.g., V:\PROFILES\ICI1\ICILOC
                    #endregion

                    DBFField field = new DBFField(fieldName, fieldType);
                    // The query returns one row per field, ordered by table and then field number,
                    // so a table's fields are appended in field-number order and its location is
                    // taken from its first row only.
                    if (dataDictionaryTablesList.Any(table => table.Name == tableName))
                    {
                        // table already exists; just add the field
                        DBFTable singleExistingTable = dataDictionaryTablesList.Single(table => table.Name == tableName);
                        singleExistingTable.Fields.Add(field);
                    }
                    else
                    {
                        // table doesn't already exist; add both table with field
                        DBFTable newTable = new DBFTable
                            {
                                Name = tableName,
                                Location = proTablePath
                            };
                        newTable.Fields.Add(field);
                        dataDictionaryTablesList.Add(newTable);
                    }
                }
            }
            // The sort keeps each table's field order and lays out the pull metadata
            // alphabetically by table.
            dataDictionaryTablesList = dataDictionaryTablesList.OrderBy(table => table.Name).ToList();
            return dataDictionaryTablesList;
        }

        /// <summary>
        /// Build the Data Dictionary.
        /// </summary>
        /// <returns></returns>
        private DataTable BuildDataDictionaryDataTable()
        {
            TraceWriter.Write("BuildDataDictionaryDataTable()", "BuildDataDictionaryDataTable");
            // Only rows for the connected company come back, so the data dictionary describes that
            // company's files and nothing else.
            return GetTableFromQuery(String.Format("SELECT Sycpath.tablid, fldno, fldsid, descrip, dtype, fldlen, compid, cdosdbf FROM Sydflds INNER JOIN Sycpath ON Sydflds.tablid = Sycpath.tablid WHERE compid='{0}' ORDER BY Sycpath.tablid, fldno", Clean(_companyId)));
        }
        #endregion

        #region Query methods

        /// <summary>
        /// Get the ARCUST value if the Customer exists.
        /// </summary>
        /// <param name="custno">Customer number</param>
        /// <returns></returns>
        public DataTable GetARCUSTForCustno(string custno)
        {
            TraceWriter.Write(String.Format("GetARCUSTForCustno({0})", custno), "GetARCUSTForCustno");
            return GetRecordForTableByFilter("arcust", String.Format("custno = '{0}'", Clean(custno)));
        }

        /// <summary>
        /// Get the ICILOC (Item / Warehouse / Completion Count) value if the Item exists.
        /// </summary>
        /// <param name="item">Item code</param>
        /// <returns></returns>
        public DataTable GetICILOCForItem(string item)
        {
            TraceWriter.Write(String.Format("GetICILOCForItem({0})", item), "GetICILOCForItem");
            return GetRecordForTableByFilter("iciloc", String.Format("item = '{0}'", Clean(item)));
        }

        /// <summary>
        /// Get the ICITEM value if the Item exists.
        /// </summary>
        /// <param name="item">Item code</param>
        /// <returns></returns>
        public DataTable GetICITEMForItem(string item)
        {
            TraceWriter.Write(String.Format("GetICITEMForItem({0})", item), "GetICITEMForItem");
            return GetRecordForTableByFilter("icitem", String.Format("item = '{0}'", Clean(item)));
        }

        /// <summary>
        /// Get a table (also known as C-Tree Files)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private DataTable GetTableFromQuery(string query)
        {
            TraceWriter.Write(String.Format("GetTableFromQuery({0})", query), "GetTableFromQuery");
            var dataTable = new DataTable();
            using (var connection = new OleDbConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    var myCommand = new OleDbCommand(query, connection);
                    var myAdapter = new OleDbDataAdapter(myCommand);
                    myAdapter.Fill(dataTable);
                }
                catch (Exception ex)
                {
                    TraceWriter.WriteError(ex.Message, "GetTableFromQuery");
                    throw;  // re-throw exception
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Get a record
        /// </summary>
        /// <param name="table"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private DataTable GetRecordForTableByFilter(string table, string filter)
        {
            TraceWriter.Write(String.Format("GetRecordForTableByFilter({0}, {1})", table, filter), "GetRecordForTableByFilter");
            // The table name goes through the data dictionary. A table that is not listed gives an
            // empty location and an invalid SELECT, which the provider rejects.
            return GetTableFromQuery(string.Format("SELECT * FROM {0} WHERE {1}", GetTableLocation(table), filter));
        }

        /// <summary>
        /// Given a datatable, only return the FIRST row, as a Dictionary of Strings.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDictionaryFromDataTableOnlyRow(DataTable table)
        {
            TraceWriter.Write("GetDictionaryFromDataTableOnlyRow()", "GetDictionaryFromDataTableOnlyRow");
            Dictionary<string, string> ret = new Dictionary<string, string>();
            // Only a result with exactly one row is converted. Zero rows or several rows give an
            // empty dictionary, so callers cannot tell "not found" apart from "ambiguous".
            if (table.Rows.Count == 1)
            {
                ret = GetDictionaryFromDataRow(table.Rows[0]);
            }
            return ret;
        }

        /// <summary>
        /// Given a DataRow, return all values as a dictionary of strings.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetDictionaryFromDataRow(DataRow row)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            if (row != null)
            {
                if (row.Table != null)
                {
                    if (row.Table.Columns != null)
                    {
                        foreach (var columnName in row.Table.Columns)
                        {
                            // Every value becomes a string through ToString, so DBNull turns into
                            // an empty string and dates and numbers use the current culture's
                            // format.
                            ret.Add(columnName.ToString(), row[columnName.ToString()].ToString());
                        }
                    }
                }
            }
            return ret;
        }
        #endregion


        #region Get the Sysdata from the TABLE named sysdata (module SO, which is SalesOrder)

        /// <summary>
        /// Get the sysdata based on the Module Code + the CompanyId.
        /// </summary>
        /// <returns>Returns the dcitionary of sysdata for that module.</returns>
        /// <exception cref="Exception">Throws if Sysdata fails to load, no rows contain SysId, multiple rows contain SysId).</exception>
        public Dictionary<string, string> GetSysdataDictionaryForModule(string module)
        {
            TraceWriter.Write(String.Format("GetSysdataDictionaryForModule({0})", module), "GetSysdataDictionaryForModule");
            // The sysdata key is the module code followed by the company id, for example "SO" plus
            // "01" gives "SO01".
            string sysId = string.Format("{0}{1}", module, _companyId);
            DataTable result = GetSysdata(sysId);
            if (result != null)
            {
                if (result.Rows != null)
                {
                    int count = result.Rows.Count;
                    // Exactly one row is required; zero or several rows throw instead of picking
                    // one.
                    if (count == 1)
                    {
                        return GetDictionaryFromDataRow(result.Rows[0]);
                    }
                    if (count > 1)
                    {
                        throw new Exception(string.Format("Found more than one Sysdata row found where sysId = '{0}'.", sysId));
                    }
                    else
                    {
                        throw new Exception(string.Format("Found 0 rows in Sysdata where sysId = '{0}'.", sysId));
                    }
                }
            }
            throw new Exception("Could not load Sysdata table.");
        }

        /// <summary>
        /// Get sysdata with a given SysId.
        /// </summary>
        /// <param name="sysId"></param>
        /// <returns>Returns the sysdata rows for that SysId.</returns>
        public DataTable GetSysdata(string sysId)
        {
            return GetTableFromQuery(string.Format("SELECT * FROM sysdata WHERE sysid = '{0}'", Clean(sysId)));
        }
        #endregion


        #region For tables pulled from query AND tables defined in DataDictionary

        /// <summary>
        /// For given tableName return query.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private string GetQueryForTable(string tableName)
        {
            TraceWriter.Write(String.Format("GetQueryForTable({0})", tableName), "GetQueryForTable");
            var ret = string.Empty;
            var table = GetSingleTable(tableName);
            if (table != null)
            {
                if (!string.IsNullOrEmpty(table.Location))
                {
                    ret = "SELECT * FROM " + table.Location;
                }
            }
            return ret;
        }

        /// <summary>
        /// For given tableName return full path to table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private string GetTableLocation(string tableName)
        {
            TraceWriter.Write(String.Format("GetTableLocation({0})", tableName), "GetTableLocation");
            var ret = string.Empty;
            var table = GetSingleTable(tableName);
            if (table != null)
            {
                ret = table.Location;
            }
            return ret;
        }

        /// <summary>
        /// For a given table returns the list of it's columns as string.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private List<string> GetColumnsFromTable(string tableName)
        {
            TraceWriter.Write(String.Format("GetColumnsFromTable({0})", tableName), "GetColumnsFromTable");
            var ret = new List<string>();
            var table = GetSingleTable(tableName);
            if (table != null)
            {
                foreach (var field in table.Fields)
                {
                    ret.Add(field.Name);
                }
                ret.Sort();
            }
            return ret;
        }

        /// <summary>
        /// Returns the number of rows returned by a query (note that this implementation is not efficient).
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private int GetRowCountFromQuery(string query)
        {
            var DataTable = GetTableFromQuery(query);
            return DataTable.Rows.Count;
        }

        /// <summary>
        /// Get a single table based on tableName.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private DBFTable GetSingleTable(string tableName)
        {
            TraceWriter.Write(String.Format("GetSingleTable({0})", tableName), "GetSingleTable");
            if (DataDictionary != null)
            {
                // The name is lower-cased to match the lower-cased names stored when the
                // dictionary was built.
                var tableList = DataDictionary.Where(t => t.Name == tableName.ToLower());
                if (tableList.Count() == 1)
                {
                    return tableList.First();
                }
                if (tableList.Count() == 0)
                {
                    return null;
                }
                throw new Exception("Found " + tableList.Count() + " tables in DataDictionary where 'Name' = [" + tableName.ToLower() + "]");
            }
            throw new Exception("DataDictionary is NULL");
        }

        /// <summary>
        /// Get a single table from the Data Dictionary.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private DBFTable GetDataDictionaryTable(string tableName)
        {
            TraceWriter.Write(String.Format("GetDataDictionaryTable({0})", tableName), "GetDataDictionaryTable");
            // Unlike GetSingleTable, the name is compared as given, so a caller passing upper or
            // mixed case gets null here.
            var tablesList = DataDictionary.Where(t => t.Name == tableName);
            if (tablesList.Count() == 1)
            {
                return tablesList.Single();
            }
            else if (tablesList.Count() == 0)
            {
                TraceWriter.Write(String.Format("Unable to find table in DataDictionary with Name '{0}'", tableName), "GetDataDictionaryTable");
                return null;
            }
            else
            {
                throw new Exception("Found " + tablesList.Count() + " tables in DataDictionary where 'Name' = [" + tableName.ToLower() + "]");
            }
        }
        #endregion

        #region Sales Order-related

        /// <summary>
        /// Get the next SO# based on the SysData 
        /// </summary>
        /// <returns></returns>
        public int GetNextSono()
        {
            // Read and write are two separate commands, so callers in this process take turns
            // between them; otherwise two could read the same int1 and get the same number.
            TraceWriter.Write("GetNextSono()", "GetNextSono");
            lock (_sonoLock)
            {
                Dictionary<string, string> sysData = GetSysdataDictionaryForModule("SO");
                if (sysData.ContainsKey("int1"))
                {
                    string sonoValue = sysData["int1"];
                    int sonoValueAsInt;
                    if (int.TryParse(sonoValue, out sonoValueAsInt))
                    {
                        // int1 holds the last number issued. It is incremented and written back before
                        // returning, so a stored 1041 returns 1042 and leaves 1042 in sysdata.
                        int nextSonoValue = sonoValueAsInt + 1;
                        UpdateSonoValue(nextSonoValue);
                        return nextSonoValue;
                    }
                    throw new Exception("Unable to parse sono to int.");
                }
                throw new Exception("Sysdata does not contain field 'int1'.");
            }
        }

        /// <summary>
        /// From Sales Order. Update the sysdata int1 value to the next value.
        /// </summary>
        /// <param name="value">Last SO# used.</param>
        private void UpdateSonoValue(int value)
        {
            // The key is built the same way as in GetSysdataDictionaryForModule("SO"), so the row
            // written is the row that was read.
            ExecuteNonQuery(string.Format("UPDATE sysdata SET int1={0} WHERE sysid = 'SO{1}'", value, Clean(_companyId)));
        }

        /// <summary>
        /// Get the FOB display.
        /// </summary>
        /// <returns></returns>
        public string GetFOB()
        {
            string fob = string.Empty;
            var result = GetSysdataDictionaryForModule("SO");
            if (result != null)
            {
                if (result.ContainsKey("str2"))
                {
                    // FOB is the 12 characters starting at index 12 of str2. A str2 shorter than
                    // 24 characters throws ArgumentOutOfRangeException.
                    return result["str2"].Substring(12, 12).ToString();
                }
            }
            return fob;
        }
        #endregion


        #region Document Type methods

        /// <summary>
        /// Build the pull metadata describing every table in the Data Dictionary and its fields.
        /// </summary>
        /// <returns></returns>
        public string XmlDocumentPullMetaData()
        {
            TraceWriter.Write("XmlDocumentPullMetaData()", "XmlDocumentPullMetaData");
            XmlDocument document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(declaration);
            XmlAttribute attr;

            XmlNode metadataNode = document.CreateElement("MetaData");
            document.AppendChild(metadataNode);

            foreach (DBFTable table in this.DataDictionary)
            {
                XmlNode dataTypeNode = document.CreateElement("DataType");
                attr = document.CreateAttribute("name");
                attr.Value = table.Name;
                dataTypeNode.Attributes.Append(attr);
                metadataNode.AppendChild(dataTypeNode);

                XmlNode recordNode = document.CreateElement("Record");
                attr = document.CreateAttribute("name");
                attr.Value = table.Name;
                recordNode.Attributes.Append(attr);
                dataTypeNode.AppendChild(recordNode);

                var _Fields = table.Fields;

                foreach (var Field in _Fields)
                {
                    XmlNode fieldNode = document.CreateElement("Field");
                    attr = document.CreateAttribute("name");
                    attr.Value = Field.Name;
                    fieldNode.Attributes.Append(attr);

                    attr = document.CreateAttribute("type");

                    // Every field is advertised as a string whatever its dBase type;
                    // GetValueByType converts values back on write.
                    attr.Value = "string";
                    fieldNode.Attributes.Append(attr);

                    recordNode.AppendChild(fieldNode);
                }
            }
            var x = document.OuterXml;
            return x;
        }

        /// <summary>
        /// Build the push metadata for the Customers, Sales Order and Items imports.
        /// </summary>
        /// <returns></returns>
        public string XmlDocumentPushMetaData()
        {
            TraceWriter.Write("XmlDocumentPushMetaData()", "XmlDocumentPushMetaData");
            IManXmlDocument xmlDocument = new IManXmlDocument();

            XmlElement importsElement = xmlDocument.NewImportsElement();
            xmlDocument.AppendChild(importsElement);
            #region Customers (import)

            XmlElement customersImportElement = xmlDocument.NewImportElement("2", "3", "Customers");
            importsElement.AppendChild(customersImportElement);
            XmlElement customersImportViewsElement = xmlDocument.NewViewsElement();
            customersImportElement.AppendChild(customersImportViewsElement);
            XmlElement customersImportViewElement = xmlDocument.NewViewElement(string.Empty, "Customers", "false", "Customers");
            customersImportViewsElement.AppendChild(customersImportViewElement);
            List<string> arcustColumns = GetColumnsFromTable("arcust");
            xmlDocument.AppendFieldElements(customersImportViewElement, arcustColumns);
            #endregion

            #region Sales Order (import)

            XmlElement sodataImportElement = xmlDocument.NewImportElement("3", "1", "Sales Order");
            importsElement.AppendChild(sodataImportElement);
            XmlElement sodataImportViewsElement = xmlDocument.NewViewsElement();
            sodataImportElement.AppendChild(sodataImportViewsElement);
            XmlElement sodataImportViewElement = xmlDocument.NewViewElement(string.Empty, "SalesOrder", "true", "Sales Order");
            sodataImportViewsElement.AppendChild(sodataImportViewElement);

            List<string> sodataImportFieldsList = new List<string>();
            List<string> somastColumns = GetColumnsFromTable("somast");
            List<string> soaddrColumns = GetColumnsFromTable("soaddr");
            foreach (string s in somastColumns)
            {
                sodataImportFieldsList.Add(s);
            }
            // Address columns that share a name with a somast column are added only once, and the
            // somast columns keep their place first.
            foreach (string s in soaddrColumns)          // address fields not already in somast
            {
                if (!sodataImportFieldsList.Contains(s))
                {
                    sodataImportFieldsList.Add(s);
                }
            }

            xmlDocument.AppendFieldElements(sodataImportViewElement, sodataImportFieldsList);
            XmlElement sodataImportSalesOrderDetailElement = xmlDocument.NewViewElement("SalesOrder", "SalesOrderDetail", "false", "Sales Order Detail");
            sodataImportViewsElement.AppendChild(sodataImportSalesOrderDetailElement);
            List<string> sotranColumns = GetColumnsFromTable("sotran");
            xmlDocument.AppendFieldElements(sodataImportSalesOrderDetailElement, sotranColumns);
            #endregion

            #region Items (import)

            XmlElement itemsImportElement = xmlDocument.NewImportElement("4", "1", "Items");
            importsElement.AppendChild(itemsImportElement);
            XmlElement itemsImportViewsElement = xmlDocument.NewViewsElement();
            itemsImportElement.AppendChild(itemsImportViewsElement);
            XmlElement itemsImportViewElement = xmlDocument.NewViewElement(string.Empty, "Items", "false", "Items");
            itemsImportViewsElement.AppendChild(itemsImportViewElement);
            List<string> necessaryFieldsFromIcitem = new List<string>();
            // Only sku is exposed for the Items import, not the full icitem column list.
            necessaryFieldsFromIcitem.Add("sku");   // Stock-Keeping Unit
            xmlDocument.AppendFieldElements(itemsImportViewElement, necessaryFieldsFromIcitem);
            #endregion
            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Returns string of Xml representing table name.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string XmlDocumentTable(string tableName)
        {
            TraceWriter.Write(String.Format("XmlDocumentTable({0})", tableName), "XmlDocumentTable");
            XmlDocument document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(declaration);
            XmlAttribute attr;

            XmlNode recordsOutNode = document.CreateElement("Records");
            attr = document.CreateAttribute("name");
            attr.Value = tableName;
            recordsOutNode.Attributes.Append(attr);
            document.AppendChild(recordsOutNode);

            XmlNode recordNode;
            XmlNode fieldNode;

            var DataSet = this.GetTable(tableName);
            if (DataSet != null)
            {
                var _Fields = DataSet.Columns;
                var _DataInRows = DataSet.Rows;

                foreach (DataRow rowItem in _DataInRows)
                {
                    recordNode = document.CreateElement("Record");
                    recordsOutNode.AppendChild(recordNode);

                    foreach (DataColumn col in _Fields)
                    {
                        var valuestoadd = rowItem[col].ToString();
                        // Fields that are blank or whitespace-only are left out of the record, so
                        // a missing Field element stands for an empty value.
                        if (valuestoadd.Trim() != "")
                        {

                            fieldNode = document.CreateElement("Field");
                            attr = document.CreateAttribute("name");
                            attr.Value = col.ToString();
                            fieldNode.Attributes.Append(attr);

                            attr = document.CreateAttribute("value");
                            attr.Value = valuestoadd;
                            fieldNode.Attributes.Append(attr);

                            recordNode.AppendChild(fieldNode);
                        }

                    }
                }
            }
            return document.OuterXml;
        }

        /// <summary>
        /// Get all rows of a table from the Data Dictionary; errors are logged and rethrown.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private DataTable GetTable(string tableName)
        {
            // The query text is built before the connection opens, so a dictionary failure
            // leaves no connection open. A table missing from the dictionary gives an empty query
            // text, and the resulting provider error is logged and rethrown.
            var myQueryString = this.GetQueryForTable(tableName);
            OleDbConnection conn = new OleDbConnection(_connectionString);
            conn.Open();

            DataTable dt = new DataTable();
            try
            {
                OleDbCommand myCommand = new OleDbCommand(myQueryString, conn);
                OleDbDataAdapter myAdapter = new OleDbDataAdapter(myCommand);
                myAdapter.Fill(dt);
            }
            catch (Exception ex)
            {
                TraceWriter.WriteError(ex.Message, "GetTable");
                throw;
            }
            finally
            {
                if (conn.State.Equals(System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// Execute a non query against the Company.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private int ExecuteNonQuery(string query)
        {
            TraceWriter.Write(String.Format("ExecuteNonQuery({0})", query), "ExecuteNonQuery");
            int ret = -1;
            using (var connection = new OleDbConnection(_connectionString))
            {
                try
                {
                    connection.Open();
                    var myCommand = new OleDbCommand(query, connection);
                    // Returns the provider's count of affected rows; callers treat any count above
                    // zero as success.
                    ret = myCommand.ExecuteNonQuery();
                    TraceWriter.Write(String.Format("Rows affected: {0}", ret), "ExecuteNonQuery");
                }
                catch (Exception ex)
                {
                    TraceWriter.WriteError(ex.Message, "ExecuteNonQuery");
                    throw;
                }
            }
            return ret;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Is the passed array either null or empty?
        /// </summary>
        /// <param name="pArray"></param>
        /// <returns></returns>
        private static bool isArrayNullOrEmpty(Array pArray)
        {
            return pArray == null || pArray.Length == 0;
        }

        /// <summary>
        /// Clean the input string by escaping any single ticks.
        /// </summary>
        /// <param name="dirty">Input string (e.g., "Let's get beer")</param>
        /// <returns>Returns cleansed string ("Let''s get beer").</returns>
        private static string Clean(string dirty)
        {
            // Doubling single quotes is the only escaping applied to values spliced into query
            // text.
            if (dirty != null && dirty.Contains("'"))
            {
                // Replace single quotes (') with doubles (')(') to escape them.
                return dirty.Replace("'", "''");
            }
            return dirty;
        }

        /// <summary>
        /// Get the type of the field in a table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private string GetType(string tableName, string fieldName)
        {
            var dataDictionaryTable = GetDataDictionaryTable(tableName);
            if (dataDictionaryTable != null)
            {
                return dataDictionaryTable.GetFieldType(fieldName);
            }
            return string.Empty;
        }   // end function

        /// <summary>
        /// Build the SQL query for an update to a table.
        /// </summary>
        /// <param name="proTable">ProTable containing updates to append to query.</param>
        /// <param name="whereClause">Condition to filter the query, without the word WHERE (e.g., "custno = 'bgc'")</param>
        /// <returns>Query to be used for updating a Sage Timberline Office Pro table.</returns>
        private string BuildUpdateQuery(ProTable proTable, string whereClause)
        {
            TraceWriter.Write(String.Format("BuildUpdateQuery(ProTable, {0}", whereClause), "BuildUpdateQuery");
            var query = new StringBuilder();
            if (proTable != null && !string.IsNullOrEmpty(proTable.Name) && proTable.FieldDictionary != null)
            {
                if (proTable.FieldDictionary.Count > 0)
                {
                    var setsList = new List<string>();
                    query.Append(String.Format("UPDATE {0} SET ", GetTableLocation(proTable.Name)));
                    foreach (var item in proTable.FieldDictionary)
                    {
                        string t = item.Key;    // table key
                        // Each value is rendered through its dictionary type; a field with no type
                        // there throws in GetValueByType.
                        string type = this.GetType(proTable.Name, t); // type for this table key
                        setsList.Add(string.Format("{0} = {1}", t, GetValueByType(proTable.Name, t, proTable.GetValue(t).ToString())));
                    }
                    query.Append(string.Join(", ", setsList.ToArray()));
                    // The where clause is added verbatim, so callers must escape any values inside
                    // it themselves.
                    query.Append(String.Format(" WHERE {0}", whereClause));
                    return query.ToString();
                }
                throw new Exception("No fields to update.");
            }
            throw new Exception("Internal error: Table not initialized properly.");
        }

        /// <summary>
        /// Build an Insert query for the passed table.
        /// </summary>
        /// <param name="proTable"></param>
        /// <returns>Query to insert a row into a Sage Timberline Office Pro table.</returns>
        private string BuildInsertQuery(ProTable proTable)
        {
            TraceWriter.Write("BuildInsertQuery()", "BuildInsertQuery");
            var query = new StringBuilder();
            if (proTable != null)
            {
                if (!string.IsNullOrEmpty(proTable.Name))
                {
                    var keysList = new List<string>();
                    var valuesList = new List<string>();
                    query.Append(String.Format("INSERT INTO {0} (", GetTableLocation(proTable.Name)));
                    // Column order and value order come from the same loop, so the two lists
                    // always line up.
                    foreach (string key in proTable.GetKeys())
                    {
                        TraceWriter.Write(String.Format("KEY: {0}", key), "BuildInsertQuery");
                        keysList.Add(key);
                        string valueAsString = proTable.GetValue(key).ToString();
                        TraceWriter.Write(String.Format("VALUE: {0}", valueAsString), "BuildInsertQuery");
                        valuesList.Add(GetValueByType(proTable.Name, key, valueAsString));
                    }
                    query.Append(string.Join(", ", keysList.ToArray()));
                    query.Append(") VALUES (");
                    query.Append(string.Join(", ", valuesList.ToArray()));
                    query.Append(")");
                }
            }
            TraceWriter.Write("Generated INSERT query: " + query.ToString(), "BuildInsertQuery");
            return query.ToString();
        }

        /// <summary>
        /// Given a table, a field in that table, and the value, determine the correct
        /// representation of the value in the query.
        /// </summary>
        /// <param name="tableName">Name of the Table in the Sage Timberline Office Pro Data Dictionary (SYDFLDS)</param>
        /// <param name="fieldName">Name gthe Field in the Table in the Sage Timberline Office Pro Data Dictionary (SYDFLDS)</param>
        /// <param name="value">The value of the field in the Sage Timberline Office Pro Table.</param>
        /// <returns></returns>
        private string GetValueByType(string tableName, string fieldName, string value)
        {
            TraceWriter.Write(String.Format("GetValueByType({0}, {1}, {2})", tableName, fieldName, value), "GetValueByType");
            var type = this.GetType(tableName, fieldName);
            switch (type)
            {
                case "C":
                    // from rules: Char | memo
                    return String.Format("'{0}'", Clean(value));
                case "D":
                    // "{}" is passed through as the empty date literal.
                    if (value == "{}")
                    {
                        return value;
                    }
                    DateTime datetime;
                    if (DateTime.TryParse(value, out datetime))
                    {
                        // The strict date literal reads the same whatever the machine's culture.
                        return "{^" + datetime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "}";
                    }
                    throw new Exception(string.Format("Unable to parse '{0}' to DateTime.", value));
                case "Y":
                case "N":
                    // From Documentation: The difference between the N and Y data types is that the Y data type shows exactly two decimal places.
                    decimal decimalValue;
                    if (decimal.TryParse(value, out decimalValue))
                    {
                        // Invariant culture keeps the decimal point as "." whatever the machine's
                        // culture is.
                        return decimalValue.ToString(CultureInfo.InvariantCulture);
                    }
                    throw new Exception(string.Format("Unable to parse '{0}' to Decimal.", value));
                case "L":
                    bool boolValue;
                    if (bool.TryParse(value, out boolValue))
                    {
                        // .TRUE. | .T.  
                        // .FALSE. | .F. 
                        if (value.ToLower() == "true")
                        {
                            return ".T.";
                        }
                        else if (value.ToLower() == "false")
                        {
                            return ".F.";
                        }
                        else
                        {
                            throw new Exception(string.Format("Unable to parse '{0}' to Boolean.", value));
                        }
                    }
                    throw new Exception(string.Format("Unable to parse '{0}' to Boolean.", value));
                case "M":
                case "G":
                    // string (surrounded by single quotes).
                    return string.Format("'{0}'", Clean(value));
                case "B":
                    // number representing location in temporary dbase table.
                    decimal locationValue;
                    if (decimal.TryParse(value, out locationValue))
                    {
                        return locationValue.ToString(CultureInfo.InvariantCulture);
                    }
                    throw new Exception(string.Format("Unable to parse '{0}' to a number.", value));
                default:
                    throw new Exception(string.Format("Unable to determine field type: '{0}'", type));
            }
        }   // end function: GetValueByType(tableName, fieldName, type, value) 

        #endregion

        /// <summary>
        /// Update an AR Customer on a Sage Proo Timberline Office data base.
        /// </summary>
        /// <param name="arcust">The ProTable to update.</param>
        /// <param name="custno">The customer to update.</param>
        /// <returns></returns>
        public bool UpdateARCUST(ProTable arcust, string custno)
        {
            TraceWriter.Write(String.Format("UpdateARCUST(ProTable, {0})", custno), "UpdateARCUST");
            var query = BuildUpdateQuery(arcust, String.Format("custno = '{0}'", Clean(custno)));
            return this.ExecuteNonQuery(query) > 0;
        }

        /// <summary>
        /// Insert a ProTable into a Sage Timberline Office table.
        /// </summary>
        /// <param name="proTable">ProTable containing the values to insert.</param>
        /// <returns></returns>
        public bool Insert(ProTable proTable)
        {
            TraceWriter.Write("Insert(ProTable)", "Insert");
            var query = BuildInsertQuery(proTable);
            return ExecuteNonQuery(query) > 0;
        }

        /// <summary>
        /// Populate a ProTable (given a ProTable already filled with schema) with defaults.
        /// </summary>
        /// <param name="table">The table to be populated.</param>
        public void PopulateProTableWithDefaults(ref ProTable table)
        {
            if (table != null && !string.IsNullOrEmpty(table.Name))
            {
                DBFTable dataDictionaryTable = this.GetDataDictionaryTable(table.Name);
                if (dataDictionaryTable != null && dataDictionaryTable.Fields != null)
                {
                    var fieldCollection = dataDictionaryTable.Fields;
                    foreach (DBFField field in fieldCollection)
                    {
                        if (field.DType == "C") // C: CHARACTER | VARCHAR
                        {
                            table.SetValue(field.Name, "");
                        }
                        else if (field.DType == "D")
                        {
                            // Date fields default to the current local time, not to an empty date.
                            table.SetValue(field.Name, DateTime.Now);
                        }
                        else if (field.DType == "N")
                        {
                            table.SetValue(field.Name, 0);
                        }
                        else if (field.DType == "Y")
                        {
                            table.SetValue(field.Name, 0);
                        }
                        else if (field.DType == "L") // L: BOOLEAN | BIT
                        {
                            table.SetValue(field.Name, false);
                        }
                        else if (field.DType == "B")    // B: BLOB | IMAGE | BINARY
                        {
                            table.SetValue(field.Name, 0);
                        }
                        else if (field.DType == "M") // M: MEMO | TEXT | LONGVARCHAR
                        {
                            table.SetValue(field.Name, "");
                        }
                        else if (field.DType == "G") // G: GENERAL | LONGVARBINARY
                        {
                            table.SetValue(field.Name, "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// HIGHLY SPECIFIC: this function uses the Transaction object to populate a ProTable object.
        /// </summary>
        /// <param name="table">The ProTable to populate.</param>
        /// <param name="transaction">The Transaction object to use to populate the ProTable.</param>
        public void PopulateProTableFromTransaction(ref ProTable table, Transaction transaction)
        {
            if (table != null && !string.IsNullOrEmpty(table.Name))
            {
                // Field names come from the data dictionary, so they are lower-case and the
                // transaction lookup uses those lower-case names.
                List<string> fieldNames = GetColumnsFromTable(table.Name);
                foreach (string fieldName in fieldNames)
                {
                    // Only fields both present and set in the transaction are copied, so defaults
                    // filled in earlier survive for the rest.
                    if (transaction.HasField(fieldName) && transaction.IsFieldSet(fieldName))
                    {
                        table.SetValue(fieldName, transaction.GetValue(fieldName));
                    }
                }
            }
        }
    }
}
