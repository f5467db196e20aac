// Stand-in for the integration host's SDK (Realisable.Resources): only the members the connector
// and the example use.
namespace Realisable.Resources
{
    /// <summary>
    /// What an import does with a record that fails.
    /// </summary>
    public enum eTransformErrorAction
    {
        HaltTransform,
        ReSaveRow,
        DiscardTransaction,
        Abort,
        Continue,
        Skip
    }

    public enum eERPUpdateOperation
    {
        Atomic,
        Batch
    }

    public static class GlobalResources
    {
        /// <summary>
        /// The transform option that holds the import type.
        /// </summary>
        public const string SYS_CONNECT_TRAN_TYPE_OPT = "SYS_CONNECT_TRAN_TYPE";
    }
}
