using Brinefen.Agent.DataModels.Interfaces.Processes;
using System;
using System.Collections.Generic;

namespace Brinefen.Agent.DataModels.Contracts.Processes
{
    /// <summary>
    /// Gathers output lines from possibly several threads up to a character budget. Once the budget
    /// runs out, the first line that overflows is cut and a notice appended, and every later line
    /// is dropped.
    /// </summary>
    public class ProcessOutputBuilder
    {
        /// <summary>
        /// Appended to the cut line, and it does not count against the budget.
        /// </summary>
        private const string SizeLimitExceedMessage = "\n(Script results were truncated because they were too large)\n";
        private const int SizeLimitDefault = 10 * 1024;
        private const int SizeLimitMax = 10 * 1024 * 1024;

        private readonly List<ProcessOutputEntry> _entries;
        private readonly object _lock;
        private int _free;

        public ProcessOutputBuilder()
            : this(null) { }

        public ProcessOutputBuilder(int? sizeLimit)
        {
            _lock = new object();
            _entries = new List<ProcessOutputEntry>();

            // A null limit means 10240. Zero, negative values, and anything above 10485760 all
            // become 10485760.
            int limit = sizeLimit ?? SizeLimitDefault;
            if (limit <= 0 || limit > SizeLimitMax)
                limit = SizeLimitMax;

            _free = limit;
        }

        public ProcessOutputBuilder AddOutput(string text)
        {
            return Add(ProcessOutputEntryKind.Output, text);
        }

        public ProcessOutputBuilder AddError(string text)
        {
            return Add(ProcessOutputEntryKind.Error, text);
        }

        public ProcessOutputBuilder AddException(string text)
        {
            return Add(ProcessOutputEntryKind.Exception, text);
        }

        public ProcessOutputBuilder Add(ProcessOutputEntryKind kind, string text)
        {
            // if already known to exceed - no need to lock, just don't append
            if (_free <= 0)
                return this;

            // The same check is repeated under the lock, so concurrent writers cannot both spend
            // the last of the budget.
            lock (_lock)
            {
                // somebody else already locked and determined the size limit has been exceeded
                if (_free <= 0)
                    return this;

                // first check if there is free space - if at least all bytes will fit
                _free -= text.Length;

                // then check if partial line case
                if (_free < 0)
                {
                    // keep the part of the line that fits
                    text = text[..^-_free] + SizeLimitExceedMessage;
                    // mark the rest of the buffer as used
                    _free = 0;
                }

                // then add new buffered line
                _entries.Add(new ProcessOutputEntry { Kind = kind, Text = text });
            }

            return this;
        }

        public ProcessOutput GetOutput()
        {
            // Wraps the internal list itself, not a copy.
            lock (_lock)
            {
                return new ProcessOutput { Entries = _entries };
            }
        }
    }
}
