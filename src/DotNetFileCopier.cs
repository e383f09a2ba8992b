/*
 * Copies a file in 64 KB chunks. After each chunk is written, it calls an optional callback with
 * the total size and the bytes copied so far. The callback's answer decides whether the copy goes
 * on, stops, is cancelled with the partial destination deleted, or goes on without further
 * callbacks. A copy that ends early throws once the streams are closed.
 */
using System;
using System.IO;

namespace PQA_PC
{
    /// <summary>
    /// The values are bit flags. All is 1 | 2 | 8 = 0x0B.
    /// </summary>
    [Flags]
    public enum CopyFileOptions : int
    {
        None = 0x00000000,
        FailIfDestinationExists = 0x00000001,
        Restartable = 0x00000002,
        AllowDecryptedDestination = 0x00000008,
        All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
    }
    public enum CopyFileCallbackAction : int
    {
        Continue = 0x00000000,
        Cancel = 0x00000001,
        Stop = 0x00000002,
        Quiet = 0x00000003
    }
    /// <summary>
    /// totalBytesTransferred is cumulative, so on the last call for a completed copy it equals
    /// totalFileSize.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, Object state, Int64 totalFileSize, Int64 totalBytesTransferred);
}

namespace PQA_PC
{
    /// <summary>
    /// Copies a file in chunks, reporting progress through the callback after each chunk; the callback's
    /// answer continues, cancels (the partial copy is removed), stops or quiets (no more reports) the copy.
    /// </summary>
    public static class FileRoutines
    {
        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state)
        {
            // This check runs before the output is opened, because FileMode.Create would otherwise
            // truncate an existing destination.
            if ((options & CopyFileOptions.FailIfDestinationExists) != 0 && destination.Exists)
                throw new IOException("File exists: " + destination.FullName);
            // The source length is read once here. done is compared with it after the loop to tell
            // a finished copy from one that ended early.
            long total = source.Length, done = 0;
            bool quiet = false, removePartial = false;
            var buffer = new byte[64 * 1024];
            using (var input = source.OpenRead())
            using (var output = new FileStream(destination.FullName, FileMode.Create, FileAccess.Write))
            {
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    done += n;
                    // With no callback, or after Quiet, the loop still copies every remaining
                    // chunk and only skips the reports.
                    if (quiet || callback == null) continue;
                    var action = callback(source, destination, state, total, done);
                    if (action == CopyFileCallbackAction.Quiet) quiet = true;
                    else if (action != CopyFileCallbackAction.Continue) { removePartial = action == CopyFileCallbackAction.Cancel; break; }
                }
            }
            // The delete runs after both using blocks have closed the streams, so the file is no
            // longer held open. It happens only for Cancel; Stop leaves the partial file in place.
            if (removePartial) destination.Delete();
            // For example, a 200 KB source stopped after the first chunk ends with done = 65536
            // and total = 204800, so it throws. An empty source never enters the loop and ends
            // with done = total = 0, so it does not throw.
            if (done < total) throw new OperationCanceledException("Copy stopped: " + source.FullName);
        }
    }
}
