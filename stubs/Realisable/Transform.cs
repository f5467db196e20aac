// Stand-in for the integration host's SDK (Realisable.Data.Transform): the transactions the host
// hands to a push connector, the iterator over them, and the interfaces the connector implements
// or calls.
using System.Collections.Generic;
using System.Linq;
using Realisable.JobDefinition;
using Realisable.Log;
using Realisable.Resources;
using Realisable.Utils.DTO;

namespace Realisable.Data.Transform
{
    /// <summary>
    /// One record of a transform. Every field of the record's view is present; only some are set.
    /// </summary>
    public class Transaction
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _setFields = new HashSet<string>();

        public Transaction(string transactionId, IEnumerable<string> fieldNames)
        {
            TransactionId = transactionId;
            Children = new List<Transaction>();
            foreach (string fieldName in fieldNames)
            {
                _values[fieldName] = null;
            }
        }

        public string TransactionId { get; private set; }

        public List<Transaction> Children { get; private set; }

        public bool HasField(string fieldName)
        {
            return _values.ContainsKey(fieldName);
        }

        public bool IsFieldSet(string fieldName)
        {
            return _setFields.Contains(fieldName);
        }

        public object GetValue(string fieldName)
        {
            object value;
            _values.TryGetValue(fieldName, out value);
            return value;
        }

        public void SetFieldValue(string fieldName, object value, bool overwrite)
        {
            _values[fieldName] = value;
            _setFields.Add(fieldName);
        }
    }

    /// <summary>
    /// Walks a tree of transactions one level at a time.
    /// </summary>
    public class TransactionIterator
    {
        private class Level
        {
            public List<Transaction> Items;
            public int Position = -1;
        }

        private readonly List<Transaction> _transactions;
        private readonly Stack<Level> _levels = new Stack<Level>();

        public TransactionIterator(List<Transaction> transactions)
        {
            _transactions = transactions;
            _levels.Push(new Level { Items = transactions });
        }

        /// <summary>
        /// True when there is no transaction at all.
        /// </summary>
        public bool EOF
        {
            get { return _transactions.Count == 0; }
        }

        /// <summary>
        /// Moves to the next transaction of the current level.
        /// </summary>
        public bool Read()
        {
            Level level = _levels.Peek();
            if (level.Position + 1 < level.Items.Count)
            {
                level.Position++;
                return true;
            }
            return false;
        }

        public Transaction Item()
        {
            Level level = _levels.Peek();
            return level.Items[level.Position];
        }

        public bool HasChild(string transactionId)
        {
            return Item().Children.Any(child => child.TransactionId == transactionId);
        }

        /// <summary>
        /// Steps into the current transaction's children of that id; Read then gives the first.
        /// </summary>
        public bool MoveChild(string transactionId)
        {
            List<Transaction> children = Item().Children.Where(child => child.TransactionId == transactionId).ToList();
            if (children.Count == 0)
            {
                return false;
            }
            _levels.Push(new Level { Items = children });
            return true;
        }

        /// <summary>
        /// Steps back, with Item on the parent again.
        /// </summary>
        public bool MoveParent()
        {
            if (_levels.Count > 1)
            {
                _levels.Pop();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Hears what a push connector does with each transaction.
    /// </summary>
    public interface ITransformAuditController
    {
        void OnProcess(string transformId, Transaction transaction);

        void OnInsert(string transformId, Transaction transaction);

        void OnUpdate(string transformId, Transaction transaction);

        void OnError(string transformId, List<ErrorEntry> errors, Transaction transaction);

        void OnWarning(string transformId, List<ErrorEntry> warnings, Transaction transaction);
    }

    /// <summary>
    /// A pull connector's records, as the host reads them.
    /// </summary>
    public interface IReader
    {
        void Initialise(TransformDefinition transformDef, bool testMode, SystemConnectorDTO system);

        string[] GetValues(ref string[] fieldIds);

        bool MoveChild(string recordId);

        bool MoveNext();

        bool MoveParent();

        int RecordCount { get; }

        string Source { get; }
    }

    /// <summary>
    /// A push connector, as the host runs it.
    /// </summary>
    public interface ITransformProcess
    {
        void Initialise(TransformDefinition transformDef,
            TransactionIterator iterator,
            bool testMode,
            eTransformErrorAction errAction,
            eERPUpdateOperation updateOperation,
            SystemConnectorDTO system,
            ITransformAuditController auditController);

        void Process();
    }
}
