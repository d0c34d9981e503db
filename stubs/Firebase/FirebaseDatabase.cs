// Stand-in for the Firebase Realtime Database SDK (Firebase.Database): the database, references and
// queries. Reads and writes go to the JSON file under FirebaseApp.StandInFolder and their tasks
// complete on a worker thread, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        static readonly object instanceGate = new object();
        static FirebaseDatabase current;

        readonly string folder;

        FirebaseDatabase(string folder)
        {
            this.folder = folder;
            File = new DatabaseFile(folder);
        }

        internal DatabaseFile File { get; }

        readonly object orderGate = new object();
        Task last = Task.CompletedTask;

        /// <summary>Runs the work on a worker thread after every earlier call, so one client's reads and writes keep their order.</summary>
        internal Task<T> InOrder<T>(Func<T> work)
        {
            lock (orderGate)
            {
                Task<T> next = last.ContinueWith(_ => work(), TaskScheduler.Default);
                last = next;
                return next;
            }
        }

        /// <summary>The database in FirebaseApp.StandInFolder; a new one when that folder has changed.</summary>
        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                string folder = FirebaseApp.StandInFolderFullPath;
                lock (instanceGate)
                {
                    if (current == null || current.folder != folder) current = new FirebaseDatabase(folder);
                    return current;
                }
            }
        }

        public DatabaseReference RootReference => new DatabaseReference(this, Array.Empty<string>());

        public DatabaseReference GetReference(string path) => new DatabaseReference(this, DatabaseTree.SplitPath(path));
    }

    public class Query
    {
        readonly bool byValue;
        readonly int lastCount;

        internal Query(FirebaseDatabase database, string[] path, bool byValue, int lastCount)
        {
            Database = database;
            Path = path;
            this.byValue = byValue;
            this.lastCount = lastCount;
        }

        internal FirebaseDatabase Database { get; }

        internal string[] Path { get; }

        internal string LastKey => Path.Length == 0 ? null : Path[Path.Length - 1];

        public Query OrderByValue() => new Query(Database, Path, true, lastCount);

        public Query LimitToLast(int limit)
        {
            if (limit <= 0) throw new ArgumentException("The limit must be a positive number.", nameof(limit));
            return new Query(Database, Path, byValue, limit);
        }

        public Task<DataSnapshot> GetValueAsync() => Database.InOrder(() => Snapshot(Database.File.Read(Path)));

        DataSnapshot Snapshot(object node)
        {
            if ((!byValue && lastCount == 0) || !(node is Dictionary<string, object> children))
                return new DataSnapshot(LastKey, node);
            IEnumerable<string> keys = DatabaseTree.SortedKeys(children);
            if (byValue) keys = keys.OrderBy(k => children[k], DatabaseTree.ValueOrder);
            List<string> kept = keys.ToList();
            if (lastCount > 0 && kept.Count > lastCount) kept = kept.GetRange(kept.Count - lastCount, lastCount);
            return new DataSnapshot(LastKey, kept.ToDictionary(k => k, k => children[k]), kept);
        }
    }

    public sealed class DatabaseReference : Query
    {
        static readonly object pushGate = new object();
        static long lastPushMillis;
        static int pushCounter;

        internal DatabaseReference(FirebaseDatabase database, string[] path) : base(database, path, false, 0) { }

        /// <summary>The last part of the path; null for the root.</summary>
        public string Key => LastKey;

        public DatabaseReference Child(string path) =>
            new DatabaseReference(Database, Path.Concat(DatabaseTree.SplitPath(path)).ToArray());

        /// <summary>A child with a new unique key: 13-digit time in milliseconds, '-', 6-digit counter, so keys sort by time.</summary>
        public DatabaseReference Push()
        {
            string key;
            lock (pushGate)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (now > lastPushMillis) { lastPushMillis = now; pushCounter = 0; }
                else if (++pushCounter > 999999) { lastPushMillis++; pushCounter = 0; }
                key = lastPushMillis.ToString("D13", CultureInfo.InvariantCulture) + "-" + pushCounter.ToString("D6", CultureInfo.InvariantCulture);
            }
            return Child(key);
        }

        public Task SetValueAsync(object value)
        {
            var change = new KeyValuePair<string[], object>(Path, DatabaseTree.Normalize(value));
            return Database.InOrder(() => { Database.File.Write(new[] { change }); return true; });
        }

        public Task SetRawJsonValueAsync(string json)
        {
            var change = new KeyValuePair<string[], object>(Path, DatabaseTree.FromJson(json));
            return Database.InOrder(() => { Database.File.Write(new[] { change }); return true; });
        }

        /// <summary>Each key is a path below this reference ("/a/b/c"); all values are written in one change.</summary>
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            if (update == null) throw new ArgumentNullException(nameof(update));
            var changes = update
                .Select(u => new KeyValuePair<string[], object>(Path.Concat(DatabaseTree.SplitPath(u.Key)).ToArray(), DatabaseTree.Normalize(u.Value)))
                .ToList();
            return Database.InOrder(() => { Database.File.Write(changes); return true; });
        }

        /// <summary>Runs the handler on the current data under the database lock; Abort leaves the data as it was.</summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            return Database.InOrder(() =>
            {
                object result = Database.File.Update(Path, current =>
                {
                    TransactionResult outcome = transaction(new MutableData(DatabaseTree.Export(current)));
                    if (outcome == null) throw new InvalidOperationException("The transaction handler returned no result.");
                    return outcome.IsSuccess ? DatabaseTree.Normalize(outcome.Data.Value) : current;
                });
                return new DataSnapshot(Key, result);
            });
        }
    }
}
