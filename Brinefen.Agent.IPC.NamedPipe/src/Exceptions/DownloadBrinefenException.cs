using System;

namespace Brinefen.Agent.IPC.NamedPipe.Exceptions
{
    /// <summary>
    /// Derives from BrinefenException so that a single catch handles both.
    /// </summary>
    public class DownloadBrinefenException : BrinefenException
    {
        public DownloadBrinefenException(string message) : base(message) { }
        public DownloadBrinefenException(string message, Exception inner) : base(message, inner) { }
    }
}
