using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// This object holds a reference of a table.
    /// </summary>
    public class DBFTable
    {
        /// <summary>
        /// Name of the Table
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Directory of the Table
        /// </summary>
        public string Location
        {
            get;
            set;
        }

        /// <summary>
        /// List of fields reference the fields of the table.
        /// </summary>
        public List<DBFField> Fields
        {
            get;
            set;
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public DBFTable()
        {
            Fields = new List<DBFField>();
        }

        /// <summary>
        /// Returns the DType of the first field whose Name equals the lowercased argument. Stored
        /// names are compared as they are, so a field named with capitals never matches. Returns an
        /// empty string when nothing matches, and throws when fieldname is null.
        /// </summary>
        public string GetFieldType(string fieldname)
        {
            if (Fields != null)
            {
                foreach (DBFField f in Fields)
                {
                    if (f.Name == fieldname.ToLower())
                    {
                        return f.DType;
                    }
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// String representation of the table
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fields.Count throws if Fields has been set to null.
            return String.Format("{0} - {1} - {2} fields", Name, Location, Fields.Count);
        }
    }
}
