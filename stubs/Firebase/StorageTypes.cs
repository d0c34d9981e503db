// Stand-in for the Cloud Storage for Firebase SDK's small types (Firebase.Storage): object metadata,
// transfer progress and the storage error.
using System;
using System.IO;

namespace Firebase.Storage
{
    public sealed class StorageMetadata
    {
        StorageMetadata(DateTime creationTime, DateTime updatedTime)
        {
            CreationTimeMillis = creationTime;
            UpdatedTimeMillis = updatedTime;
        }

        /// <summary>When the object was created (UTC), from the stored file; never later than UpdatedTimeMillis.</summary>
        public DateTime CreationTimeMillis { get; }

        /// <summary>When the object was last written (UTC), from the stored file.</summary>
        public DateTime UpdatedTimeMillis { get; }

        internal static StorageMetadata Of(string file)
        {
            DateTime updated = File.GetLastWriteTimeUtc(file);
            DateTime created = File.GetCreationTimeUtc(file);
            return new StorageMetadata(created < updated ? created : updated, updated);
        }
    }

    /// <summary>How far a transfer has come; UploadState and DownloadState report it.</summary>
    public abstract class TransferState
    {
        protected TransferState(long bytesTransferred, long totalByteCount)
        {
            BytesTransferred = bytesTransferred;
            TotalByteCount = totalByteCount;
        }

        public long BytesTransferred { get; }

        public long TotalByteCount { get; }
    }

    public sealed class UploadState : TransferState
    {
        internal UploadState(long bytesTransferred, long totalByteCount) : base(bytesTransferred, totalByteCount) { }
    }

    public sealed class DownloadState : TransferState
    {
        internal DownloadState(long bytesTransferred, long totalByteCount) : base(bytesTransferred, totalByteCount) { }
    }

    /// <summary>Hands each progress report to the action given, on the thread doing the transfer.</summary>
    public class StorageProgress<T> : IProgress<T>
    {
        readonly Action<T> handler;

        public StorageProgress(Action<T> handler)
        {
            this.handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void Report(T value) => handler(value);
    }

    public sealed class StorageException : Exception
    {
        public const int ErrorObjectNotFound = -13010;

        internal StorageException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
