/*
 * Six-byte signature that every message header carries and is checked against on read.
 */
namespace Brinefen.Agent.IPC.NamedPipe;

public class Constants
{
    public static readonly byte[] BrinefenMessageSignature = new byte[6] { 83, 89, 78, 67, 82, 79 };
}
