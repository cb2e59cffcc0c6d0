/*
 * Stream helpers that read all remaining text lines or bytes into memory, from the stream's
 * current position to its end.
 */
using System.Text;

namespace Brinefen.Agent.IO;

public static class StreamExtensions
{
    public static IReadOnlyCollection<string> ReadAllLines(this Stream stream)
    {
        return ReadAllLines(stream, Encoding.UTF8);
    }

    public static IReadOnlyCollection<string> ReadAllLines(this Stream stream, Encoding encoding)
    {
        // Disposing the reader also closes the caller's stream. ReadLine splits on \n, \r or \r\n
        // and drops the terminators; an empty stream gives an empty list.
        using (var reader = new StreamReader(stream, encoding))
        {
            var lines = new List<string>();

            while (true)
            {
                var line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }

                lines.Add(line);
            }

            return lines;
        }
    }
    
    public static byte[] ReadAllBytes(this Stream stream)
    {
        using (var memoryStream = new MemoryStream())
        {
            // The source stream is left open.
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }

    public static async Task<byte[]> ReadAllBytesAsync(this Stream stream)
    {
        var tempStream = new MemoryStream();
        try
        {
            await stream.CopyToAsync(tempStream).ConfigureAwait(false);
            return tempStream.ToArray();
        }
        finally
        {
            tempStream?.Dispose();
        }
    }
}
