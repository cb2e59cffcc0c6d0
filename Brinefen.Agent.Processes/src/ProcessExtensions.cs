/*
 * Reads a text stream to its end on one background task, one character at a time, and passes
 * complete lines to a callback from a second task. The reader task fills a shared concurrent
 * queue. The processing task drains that queue and splits lines on '\r' or '\n'. Once the reader
 * has finished and the queue is empty, it flushes any unterminated last line. Failures in either
 * task are logged, not thrown.
 */
using System.Text;
using Serilog;

namespace Brinefen.Agent.Processes;

internal static class ProcessExtensions
{
    internal static Task ReadToTheEndWithoutWaitingForNewLine(this TextReader reader, string name, Action<string> action)
    {
        // Shared between the two tasks: the reader task only enqueues and the processing task only
        // dequeues.
        var queue = new System.Collections.Concurrent.ConcurrentQueue<char>();
        Task readerTask = Task.Run(() =>
        {
            try
            {
                int next;
                // Read returns -1 only at end of stream, which ends this task and lets the
                // processing loop stop.
                while ((next = reader.Read()) > -1)
                {
                    queue.Enqueue((char)next);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to read from the {name} stream", name);
            }
        });

        Task processTask = Task.Run(async () =>
        {
            try
            {
                var sb = new StringBuilder();
                var afterCr = false;
                while (true)
                {
                    if (queue.TryDequeue(out char next))
                    {
                        if (next is not '\r' and not '\n')
                        {
                            sb.Append(next);
                        }
                        // Treats "\r\n" as one line break so it does not produce an extra empty
                        // line, even when the '\n' is queued after the '\r' was taken; a lone '\r'
                        // or '\n' still ends a line.
                        else if (next == '\r' || !afterCr)
                        {
                            action(sb.ToString());
                            sb.Clear();
                        }
                        afterCr = next == '\r';
                    }
                    else
                    {
                        // An empty queue alone does not mean the stream is done, because the
                        // reader may still be blocked waiting for more data.
                        if (readerTask.IsCompleted)
                        {
                            if (sb.Length > 0)
                            {
                                action(sb.ToString());
                                sb.Clear();
                            }

                            break;
                        }

                        // Polls every half second while idle, so a finished line can wait up to
                        // about 500 ms before reaching the callback.
                        await Task.Delay(500);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to process output from the {name} stream", name);
            }
        });

        // Completes when both tasks end. Both catch their own exceptions, so read or callback
        // errors do not fault this task.
        return Task.WhenAll(readerTask, processTask);
    }
}
