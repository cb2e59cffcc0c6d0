/*
 * Uploads the agent's log files in chunks and deletes past days' files once they are fully sent.
 * DumpLogs walks the files listed in the logs folder, then an external Velopack log, and for each
 * one reads chunks from a byte offset stored per path in the log-dumper config. Each chunk is cut
 * after its last recognised log line and posted through the backend API. The offset is advanced
 * and saved only after a successful post, so a failed chunk is read again on a later run. Files
 * named with today's date are kept and resumed.
 */
using System.Text;
using System.Text.RegularExpressions;
using Serilog;
using Brinefen.Agent.DataModels.Interfaces.Configuration;
using Brinefen.Agent.DataModels.Interfaces.IO;
using Brinefen.Agent.DataModels.Interfaces.LogDumper;

namespace Brinefen.Agent.Services.LogDumper.Services
{
    public interface ILogDumperService
    {
        Task DumpLogs(CancellationToken cancellationToken = default);
    }

    public class LogDumperService : ILogDumperService
    {
        private readonly ILogDumperBackendApiService backendApi;
        private readonly IEnvironment environment;
        private readonly IFileSystemTools fileSystemTools;
        private readonly ILogDumperConfigService logDumperConfig;
        private readonly ILogger _logger;

        /// <summary>
        /// Matches a line that starts with a yyyy-MM-dd HH:mm:ss stamp and later holds a bracketed
        /// word; the RightToLeft twin below finds the last such line in the chunk.
        /// </summary>
        private static readonly Regex FirstTimestampRegex = new Regex(
            @"^(?<datetime>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}).*\[\w+\]",
            RegexOptions.Multiline);
        private static readonly Regex LastTimestampRegex = new Regex(
            @"^(?<datetime>\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}).*\[\w+\]",
            RegexOptions.Multiline | RegexOptions.RightToLeft);

        /// <summary>
        /// Fallback form for lines like [name-1:42] [13:05:09] [Info], which carry only a time of
        /// day.
        /// </summary>
        private static readonly Regex FirstTimeOnlyRegex = new Regex(
            @"^\[[\w-]+:\d+\]\s+\[(?<time>\d{2}:\d{2}:\d{2})\]\s+\[\w+\]",
            RegexOptions.Multiline);
        private static readonly Regex LastTimeOnlyRegex = new Regex(
            @"^\[[\w-]+:\d+\]\s+\[(?<time>\d{2}:\d{2}:\d{2})\]\s+\[\w+\]",
            RegexOptions.Multiline | RegexOptions.RightToLeft);

        private const string LogLineDatetimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const string LogLineTimeOnlyFormat = "HH:mm:ss";

        public LogDumperService(ILogger logger,
            IEnvironment environment,
            IFileSystemTools fileSystemTools,
            ILogDumperBackendApiService backendApi,
            ILogDumperConfigService logDumperConfig)
        {
            _logger = logger;
            this.backendApi = backendApi;
            this.environment = environment;
            this.logDumperConfig = logDumperConfig;
            this.fileSystemTools = fileSystemTools;
        }

        public async Task DumpLogs(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await DumpLogsInternal(cancellationToken);
        }

        private async Task DumpLogsInternal(CancellationToken cancellationToken = default)
        {
            try
            {
                // Names from the folder are joined to LogsPath, so the offset keys are full paths;
                // the list is taken once, before any file is deleted.
                var logFilePaths = fileSystemTools.GetFilesFromDir(environment.LogsPath)
                    .Select(localFilePath => Path.Combine(environment.LogsPath, localFilePath))
                    .ToArray();

                _logger.Information("Starting log dump for {FilesCount} files", logFilePaths.Length);
                foreach (var filePath in logFilePaths)
                {
                    _logger.Information("Starting log dump for file: {FilePath}", filePath);
                    await DumpLogFile(filePath, cancellationToken);
                }

                await DumpExternalLogFiles(cancellationToken);
            }
            catch (Exception e)
            {
                // A failure in any file is logged and rethrown, so the remaining files wait for
                // the next call.
                _logger.Error(e, "Log dump failed.");
                throw;
            }
        }

        private async Task DumpExternalLogFiles(CancellationToken cancellationToken)
        {
            var velopackLogFile = environment.VelopackLogFilePath;
            // Unless its name ends in today's date digits, this file is handled as a past day's
            // file: sent whole and deleted once it has been read to the end.
            if (!string.IsNullOrEmpty(velopackLogFile) &&
                fileSystemTools.IsFileExists(velopackLogFile))
            {
                _logger.Information("Starting log dump for Velopack log file: {FilePath}", velopackLogFile);
                await DumpLogFile(velopackLogFile, cancellationToken);
            }
        }

        private async Task DumpLogFile(string filePath, CancellationToken cancellationToken = default)
        {
            // Chunks keep coming while the last one filled the whole chunk size and was sent, with
            // a 100 ms pause between them.
            while (await DumpLogFileChunk(filePath, cancellationToken))
            {
                _logger.Information("Subsequent chunk processing required for log file: {FilePath}", filePath);
                await Task.Delay(TimeSpan.FromMilliseconds(100), cancellationToken);
            }
        }

        private async Task<bool> DumpLogFileChunk(string filePath, CancellationToken cancellationToken = default)
        {
            _logger.Information("Chunk processing log file: {FilePath}", filePath);

            var trimmedPath = Path.GetFileNameWithoutExtension(filePath);
            // The name counts as today's when it ends in today's yyyyMMdd; this is checked for
            // each chunk, so after midnight the same file becomes a past day's file.
            var isToday = trimmedPath.EndsWith(DateTime.Today.ToString("yyyyMMdd"));
            // A file without a saved offset starts at 0; the offset counts bytes, while the chunk
            // size is compared with the string's character length.
            var originalOffset = logDumperConfig.Offsets.TryGetValue(filePath, out long value) ? value : 0;
            var logString = await fileSystemTools.ReadTextAsync(filePath, logDumperConfig.ChunkSizeForLogDump, originalOffset);
            bool moreCharactersLeftToRead = logString.Length == logDumperConfig.ChunkSizeForLogDump;
            // validBytesLength runs up to, but not including, the first newline after the last
            // recognised line's start, so a trailing partial line waits for the next chunk.
            var (startTime, endTime, validBytesLength) = ParseLogContent(logString);
            // A past day's file read to its end is sent whole, including any lines without a
            // timestamp after the last stamped line; so is a past day's chunk with no stamped line.
            var isDoneWithFile = !isToday && !moreCharactersLeftToRead;
            if (isDoneWithFile || (!isToday && validBytesLength == 0))
            {
                validBytesLength = logString.Length;
            }

            // An empty chunk, or today's chunk with no recognised line, sends nothing. A past day's
            // file gets here only when read to its end, and is deleted.
            if (validBytesLength == 0)
            {
                _logger.Information("No logs to send from {path}", filePath);
                if (!isToday)
                {
                    fileSystemTools.DeleteFile(filePath);
                    
                    logDumperConfig.Offsets.Remove(filePath);
                    logDumperConfig.Save();
                }

                return false;
            }

            // For a chunk "A\nB\nc" where A and B are stamped lines and c is not, today's file
            // sends "A\nB", and the next read starts at "\nc".
            var contentToSend = logString.Substring(0, validBytesLength);
            // Falls back to the current time when the chunk has no parseable timestamp, which only
            // happens for a past-day file.
            var timestamp = startTime ?? endTime ?? DateTime.Now;
            var filename = TrimTimestamp(filePath);

            try
            {
                await backendApi.SendLogDump(timestamp, filename, contentToSend, startTime, endTime, cancellationToken);
                _logger.Information("Logs from {file} for date range {startTime} - {endTime} were successfully dumped", filePath, startTime, endTime);
            }
            catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // Only a cancellation of this token propagates; any other failure ends this file
                // for now, and the offset stays unsaved so the same chunk is sent again later.
                _logger.Warning(e, "Can't dump logs from file {file}", filePath);
                return false;
            }

            // The offset moves by the sent text's Encoding.Default byte count, not by its
            // character count.
            logDumperConfig.Offsets[filePath] = originalOffset + Encoding.Default.GetByteCount(contentToSend);
            if (isDoneWithFile)
            {
                fileSystemTools.DeleteFile(filePath);

                logDumperConfig.Offsets.Remove(filePath);
            }

            logDumperConfig.Save();
            // True only when a full-size chunk was read, which makes DumpLogFile fetch the next
            // one; a finished past-day file always returns false here.
            return moreCharactersLeftToRead;
        }

        private (DateTime? StartTime, DateTime? EndTime, int validBytes) ParseLogContent(string content)
        {
            // The full date-and-time form is tried first; only a chunk with no such line is
            // checked for the time-only form, and a chunk with neither yields zero valid length.
            var firstMatch = FirstTimestampRegex.Match(content);
            var lastMatch = LastTimestampRegex.Match(content);
            
            if (firstMatch.Success)
            {
                return BuildResult(content, firstMatch, lastMatch, LogLineDatetimeFormat, "datetime");
            }
            
            var firstTimeOnlyMatch = FirstTimeOnlyRegex.Match(content);
            var lastTimeOnlyMatch = LastTimeOnlyRegex.Match(content);
            
            if (firstTimeOnlyMatch.Success)
            {
                // convert the time on today's date at midnight, and add this this the time of day
                return BuildResult(content, firstTimeOnlyMatch, lastTimeOnlyMatch, 
                    LogLineTimeOnlyFormat, "time", dateOnly: DateTime.Today);
            }
            
            return (null, null, 0);
        }

        private static (DateTime? StartTime, DateTime? EndTime, int validBytes) BuildResult(
            string content,
            Match firstMatch,
            Match lastMatch,
            string format,
            string groupName,
            DateTime? dateOnly = null)
        {
            // If the last-match search finds nothing, the end time falls back to the start time.
            var startTime = ParseTimestamp(firstMatch, format, groupName, dateOnly);
            var endTime = lastMatch.Success 
                ? ParseTimestamp(lastMatch, format, groupName, dateOnly) 
                : startTime;
            
            var validBytes = 0;
            var timestampMatch = lastMatch.Success ? lastMatch : firstMatch;
            // With no newline after the last stamp, the whole chunk counts as valid.
            var newLinePosition = content.IndexOf('\n', timestampMatch.Index);
            validBytes = newLinePosition == -1 
                ? content.Length 
                : newLinePosition;
            
            return (startTime, endTime, validBytes);
        }

        private static DateTime? ParseTimestamp(
            Match match, string format, string groupName, DateTime? dateOnly)
        {
            if (!match.Success) return null;
            
            // The regex checks only digit shapes, so a stamp such as 25:00:00 makes ParseExact
            // throw FormatException, which escapes DumpLogFileChunk and stops the current dump
            // run.
            var datePart = DateTime.ParseExact(
                match.Groups[groupName].Value,
                format,
                null,
                System.Globalization.DateTimeStyles.AssumeLocal);
                
            // For a time-only match the time of day is moved onto dateOnly, so 13:05:09 becomes
            // today at 13:05:09.
            return dateOnly.HasValue 
                ? dateOnly.Value.Add(datePart.TimeOfDay) 
                : datePart;
        }

        private static string TrimTimestamp(string path)
        {
            var filename = Path.GetFileNameWithoutExtension(path);
            // Strips eight trailing digits once the extension is gone; the lookbehind needs a
            // character before them, so "agent" plus eight digits becomes "agent", while a name
            // made only of eight digits stays as it is.
            var postfixWithTimestampRegex = new Regex(@"(?<=.)\d{8}$");
            filename = postfixWithTimestampRegex.Replace(filename, string.Empty);

            return filename;
        }
    }
}
