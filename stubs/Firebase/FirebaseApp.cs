// Stand-in for the Firebase app SDK (Firebase.FirebaseApp): the default app, its editor settings, and the
// folder on disk where this stand-in keeps the database and storage data.
using System.Collections.Generic;
using System.IO;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        static volatile string standInFolder;
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();

        FirebaseApp() { }

        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        /// <summary>
        /// Folder holding database.json and storage/ (set by the host). Null or empty means the default,
        /// "firebase" under the current directory. Database and storage DefaultInstance follow a change.
        /// </summary>
        public static string StandInFolder
        {
            get => standInFolder ?? Path.Combine(Directory.GetCurrentDirectory(), "firebase");
            set => standInFolder = string.IsNullOrEmpty(value) ? null : value;
        }

        internal static string StandInFolderFullPath => Path.GetFullPath(StandInFolder);

        /// <summary>Settings given through Firebase.Unity.Editor, by name.</summary>
        internal void SetSetting(string name, string value)
        {
            lock (settings) settings[name] = value;
        }
    }
}
