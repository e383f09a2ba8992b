using System;
using System.IO;

namespace PQA_PC
{
    /// <summary>
    /// Flags enum: values are powers of two and may be OR-ed, as All does.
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
    /// <summary>
    /// Values a copy callback returns after each progress report to steer the rest of the copy.
    /// </summary>
    public enum CopyFileCallbackAction : int
    {
        Continue = 0x00000000,
        Cancel = 0x00000001,
        Stop = 0x00000002,
        Quiet = 0x00000003
    }
    /// <summary>
    /// Both sizes are in bytes and 64-bit so files over 2 GB are reported without overflow.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, Object state, Int64 totalFileSize, Int64 totalBytesTransferred);
}
