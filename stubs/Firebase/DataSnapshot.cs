// Stand-in for the Firebase Realtime Database SDK's data classes (Firebase.Database): DataSnapshot,
// MutableData and TransactionResult. Values come out as the SDK gives them: long, double, string,
// bool, Dictionary<string, object>, or List<object> for keys 0..n-1.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Database
{
    public sealed class DataSnapshot
    {
        readonly object node;
        readonly IList<string> order;

        /// <summary>node is a stored node; order lists its children when a query ordered them.</summary>
        internal DataSnapshot(string key, object node, IList<string> order = null)
        {
            Key = key;
            this.node = node;
            this.order = order;
        }

        public string Key { get; }

        public object Value => DatabaseTree.Export(node, order);

        public long ChildrenCount => node is Dictionary<string, object> children ? children.Count : 0;

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (!(node is Dictionary<string, object> children)) return Enumerable.Empty<DataSnapshot>();
                return (order ?? DatabaseTree.SortedKeys(children)).Select(k => new DataSnapshot(k, children[k])).ToList();
            }
        }

        public DataSnapshot Child(string path)
        {
            string[] parts = DatabaseTree.SplitPath(path);
            return new DataSnapshot(parts.Length == 0 ? Key : parts[parts.Length - 1], DatabaseTree.Get(node, parts));
        }

        public bool HasChild(string path) => DatabaseTree.Get(node, DatabaseTree.SplitPath(path)) != null;
    }

    /// <summary>The data a transaction handler sees and changes.</summary>
    public sealed class MutableData
    {
        internal MutableData(object value)
        {
            Value = value;
        }

        public object Value { get; set; }

        public long ChildrenCount => DatabaseTree.Normalize(Value) is Dictionary<string, object> children ? children.Count : 0;
    }

    public sealed class TransactionResult
    {
        TransactionResult(bool isSuccess, MutableData data)
        {
            IsSuccess = isSuccess;
            Data = data;
        }

        internal bool IsSuccess { get; }

        internal MutableData Data { get; }

        public static TransactionResult Success(MutableData resultData) =>
            new TransactionResult(true, resultData ?? throw new ArgumentNullException(nameof(resultData)));

        public static TransactionResult Abort() => new TransactionResult(false, null);
    }
}
