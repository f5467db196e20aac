// Stand-in for the FoxPro OLE DB provider reached through System.Data.OleDb, which can't be had
// here: fills a DataTable from the command's rows (see OleDbCommand).
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand { get; private set; }

        /// <summary>
        /// Adds the result's columns and rows; a logical (L) column gives booleans. Returns the
        /// number of rows added.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            return SelectCommand.Execute(command =>
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!dataTable.Columns.Contains(reader.GetName(i)))
                        {
                            dataTable.Columns.Add(reader.GetName(i), IsLogical(reader, i) ? typeof(bool) : typeof(object));
                        }
                    }
                    int rows = 0;
                    while (reader.Read())
                    {
                        DataRow row = dataTable.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? DBNull.Value : IsLogical(reader, i) ? reader.GetBoolean(i) : reader.GetValue(i);
                        }
                        dataTable.Rows.Add(row);
                        rows++;
                    }
                    return rows;
                }
            });
        }

        private static bool IsLogical(SqliteDataReader reader, int ordinal)
        {
            return string.Equals(reader.GetDataTypeName(ordinal), "LOGICAL", StringComparison.OrdinalIgnoreCase);
        }
    }
}
