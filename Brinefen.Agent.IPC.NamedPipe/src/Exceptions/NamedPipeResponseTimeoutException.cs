/*
 * Raised when an awaited reply does not arrive in time; it can be caught as a BrinefenException.
 */
using System;

namespace Brinefen.Agent.IPC.NamedPipe.Exceptions;

public class NamedPipeResponseTimeoutException : BrinefenException
{
    public NamedPipeResponseTimeoutException(string message) : base(message) { }
    public NamedPipeResponseTimeoutException(string message, Exception inner) : base(message, inner) { }
}
