// Stand-in for the FoxPro OLE DB provider reached through System.Data.OleDb, which can't be had
// here: the connection's Data Source is the folder of the system's free tables (see OleDbCommand).
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            State = ConnectionState.Closed;
        }

        public string ConnectionString { get; private set; }

        public ConnectionState State { get; private set; }

        /// <summary>
        /// The folder in which a bare table name is looked up.
        /// </summary>
        internal string DataSource { get; private set; }

        /// <summary>
        /// Fails when the Data Source folder is missing.
        /// </summary>
        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object folder;
            DataSource = builder.TryGetValue("Data Source", out folder) ? folder.ToString() : string.Empty;
            if (!Directory.Exists(DataSource))
            {
                throw new InvalidOperationException(string.Format("Invalid path or file name '{0}'.", DataSource));
            }
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
