// Stand-in for FullSerializer's fsResult: success or failure of a serializer step, with its
// messages. Results merge with +: the sum fails if either part failed.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public struct fsResult
    {
        bool failed;
        bool warned;
        List<string> messages;

        public static readonly fsResult Success = new fsResult();

        public static fsResult Fail(string message)
        {
            return new fsResult { failed = true, messages = new List<string> { message } };
        }

        public static fsResult Warn(string message)
        {
            return new fsResult { warned = true, messages = new List<string> { message } };
        }

        public static fsResult operator +(fsResult a, fsResult b)
        {
            if (b.messages == null)
                return a;
            var merged = new List<string>();
            if (a.messages != null) merged.AddRange(a.messages);
            merged.AddRange(b.messages);
            return new fsResult { failed = a.failed || b.failed, warned = a.warned || b.warned, messages = merged };
        }

        public bool Failed { get { return failed; } }
        public bool Succeeded { get { return !failed; } }
        /// <summary>
        /// HasWarnings is true here only after Warn; in FullSerializer it is true whenever the
        /// result holds any message, failure messages included.
        /// </summary>
        public bool HasWarnings { get { return warned; } }

        public string FormattedMessages
        {
            get { return messages == null ? string.Empty : string.Join(",\n", messages); }
        }

        public fsResult AssertSuccess()
        {
            if (failed) throw new Exception(FormattedMessages);
            return this;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (failed || warned) throw new Exception(FormattedMessages);
            return this;
        }
    }
}
