// Stand-in for the Cloud Storage for Firebase SDK (Firebase.Storage): storage and object references.
// An object is the file <StandInFolder>/storage/<bucket>/<path>; uploads and downloads copy files
// on a worker thread and report their progress.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public sealed class FirebaseStorage
    {
        static readonly object instanceGate = new object();
        static FirebaseStorage current;

        FirebaseStorage(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        /// <summary>The storage in FirebaseApp.StandInFolder; a new one when that folder has changed.</summary>
        public static FirebaseStorage DefaultInstance
        {
            get
            {
                string folder = FirebaseApp.StandInFolderFullPath;
                lock (instanceGate)
                {
                    // The SDK keeps one storage instance per app. Here a new one is made whenever
                    // the folder changes, and references taken earlier keep their old instance and
                    // so its old folder.
                    if (current == null || current.Folder != folder) current = new FirebaseStorage(folder);
                    return current;
                }
            }
        }

        /// <summary>url is "gs://bucket/" or "gs://bucket/some/path".</summary>
        public StorageReference GetReferenceFromUrl(string url)
        {
            const string scheme = "gs://";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("A storage url starts with gs://, not: " + url, nameof(url));
            string rest = url.Substring(scheme.Length);
            int slash = rest.IndexOf('/');
            string bucket = slash < 0 ? rest : rest.Substring(0, slash);
            if (bucket.Length == 0 || bucket == "." || bucket == "..")
                throw new ArgumentException("The storage url names no bucket: " + url, nameof(url));
            return new StorageReference(this, bucket, Array.Empty<string>()).Child(slash < 0 ? "" : rest.Substring(slash + 1));
        }
    }

    public sealed class StorageReference
    {
        readonly FirebaseStorage storage;
        readonly string bucket;
        readonly string[] path;

        internal StorageReference(FirebaseStorage storage, string bucket, string[] path)
        {
            this.storage = storage;
            this.bucket = bucket;
            this.path = path;
        }

        string ObjectFile => Path.Combine(new[] { storage.Folder, "storage", bucket }.Concat(path).ToArray());

        public StorageReference Child(string pathString)
        {
            if (pathString == null) throw new ArgumentNullException(nameof(pathString));
            string[] parts = pathString.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == "." || p == ".."))
                throw new ArgumentException("A storage path cannot contain \".\" or \"..\": " + pathString, nameof(pathString));
            return new StorageReference(storage, bucket, path.Concat(parts).ToArray());
        }

        /// <summary>Copies the local file in as this object. metadata and resumeSession are accepted but not used.</summary>
        public Task<StorageMetadata> PutFileAsync(string filePath, StorageMetadata metadata, IProgress<UploadState> progress,
            CancellationToken cancelToken, Uri resumeSession)
        {
            return Task.Run(() =>
            {
                string target = ObjectFile;
                Copy(filePath, target, cancelToken, (done, total) => progress?.Report(new UploadState(done, total)));
                return StorageMetadata.Of(target);
            }, cancelToken);
        }

        /// <summary>Copies this object out to destinationPath.</summary>
        public Task GetFileAsync(string destinationPath, IProgress<DownloadState> progress, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                string source = ExistingObjectFile();
                Copy(source, destinationPath, cancelToken, (done, total) => progress?.Report(new DownloadState(done, total)));
            }, cancelToken);
        }

        public Task<StorageMetadata> GetMetadataAsync() => Task.Run(() => StorageMetadata.Of(ExistingObjectFile()));

        string ExistingObjectFile()
        {
            string file = ObjectFile;
            if (!File.Exists(file))
                throw new StorageException(StorageException.ErrorObjectNotFound,
                    "Object does not exist at location: gs://" + bucket + "/" + string.Join("/", path));
            return file;
        }

        /// <summary>Copies through a temporary file beside the target, so the target never holds half a copy.</summary>
        static void Copy(string from, string to, CancellationToken cancelToken, Action<long, long> report)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));
            string fullTarget = Path.GetFullPath(to);
            Directory.CreateDirectory(Path.GetDirectoryName(fullTarget));
            string part = fullTarget + "." + Guid.NewGuid().ToString("N") + ".part";
            try
            {
                using (FileStream input = File.OpenRead(from))
                using (FileStream output = File.Create(part))
                {
                    long total = input.Length, done = 0;
                    byte[] buffer = new byte[81920];
                    int read;
                    report(0, total);
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, read);
                        done += read;
                        report(done, total);
                    }
                }
                File.Move(part, fullTarget, true);
            }
            finally
            {
                if (File.Exists(part)) File.Delete(part);
            }
        }
    }
}
