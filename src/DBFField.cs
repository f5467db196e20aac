namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// This object holds a reference of a field of a table.
    /// </summary>
    public class DBFField
    {
        /// <summary>
        /// Name of the Field
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Data type of the Field (C, N, D, L, ...)
        /// </summary>
        public string DType
        {
            get;
            set;
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        public DBFField(string name, string dtype)
        {
            Name = name;
            DType = dtype;
        }
    }
}
