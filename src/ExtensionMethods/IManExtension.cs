using Realisable.Data.Transform;

namespace ObviNo.Connectors45.DBF.ExtensionMethods
{
    /// <summary>
    /// Extensions to IMan objects, which may or may not be replacable/repackagable 
    /// should IMan change at a later date.
    /// </summary>
    public static class IManExtension
    {
        /// <summary>
        /// Check if an individual field can be set by the connector.
        /// </summary>
        public static bool CanFieldBeSet(this Transaction transaction, string fieldName)
        {
            // True if the field exists and is either unset or holds a single value. A field
            // holding an ArrayList is treated as not settable.
            bool hasField = transaction.HasField(fieldName);
            if (hasField)
            {
                bool isFieldSet = transaction.IsFieldSet(fieldName);
                if (isFieldSet)
                {
                    var value = transaction.GetValue(fieldName);
                    hasField = !(value is System.Collections.ArrayList);
                }
            }
            return hasField;
        }


    }
}
