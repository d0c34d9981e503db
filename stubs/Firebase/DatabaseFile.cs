// Stand-in for the Firebase Realtime Database server: the whole tree lives in one JSON file,
// <StandInFolder>/database.json, read at first use and written again after every change.
using System;
using System.Collections.Generic;
using System.IO;

namespace Firebase.Database
{
    internal sealed class DatabaseFile
    {
        readonly object gate = new object();
        readonly string folder;
        readonly string file;
        bool loaded;
        object root;

        internal DatabaseFile(string folder)
        {
            this.folder = folder;
            file = Path.Combine(folder, "database.json");
        }

        internal object Read(IReadOnlyList<string> path)
        {
            lock (gate)
            {
                Load();
                return DatabaseTree.Get(root, path);
            }
        }

        /// <summary>Puts each node at its path, all in one change.</summary>
        internal void Write(IEnumerable<KeyValuePair<string[], object>> changes)
        {
            lock (gate)
            {
                Load();
                object next = root;
                foreach (KeyValuePair<string[], object> change in changes)
                    next = DatabaseTree.Set(next, change.Key, change.Value);
                Save(next);
            }
        }

        /// <summary>Replaces the node at path by change(current node); the same node back leaves the tree as it is.</summary>
        internal object Update(IReadOnlyList<string> path, Func<object, object> change)
        {
            lock (gate)
            {
                Load();
                object current = DatabaseTree.Get(root, path);
                object next = change(current);
                if (!ReferenceEquals(next, current)) Save(DatabaseTree.Set(root, path, next));
                return next;
            }
        }

        void Load()
        {
            if (loaded) return;
            string json = File.Exists(file) ? File.ReadAllText(file) : "";
            root = string.IsNullOrWhiteSpace(json) ? null : DatabaseTree.FromJson(json);
            loaded = true;
        }

        void Save(object next)
        {
            Directory.CreateDirectory(folder);
            string part = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(part, DatabaseTree.ToJson(next));
            File.Move(part, file, true);
            root = next;
        }
    }
}
