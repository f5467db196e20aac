namespace ObviNo.Connectors45.DBF
{
    /// <summary>
    /// The import types supported by the connector.
    /// </summary>
    public enum ImportTypeEnum
    {
        /// <summary>
        /// The values are explicit, so they should not be renumbered.
        /// </summary>
        Customers = 2,
        SalesOrder = 3
    }
}
