/*
 * Base exception for errors raised by this pipe layer, such as malformed headers and response
 * timeouts.
 */
using System;

namespace Brinefen.Agent.IPC.NamedPipe.Exceptions
{
    public class BrinefenException : Exception
    {
        public BrinefenException(string message) : base(message) { }
        public BrinefenException(string message, Exception inner) : base(message, inner) { }
    }
}
