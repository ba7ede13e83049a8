using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace ObvaVo
{
    /// <summary>
    /// Reports of a background worker, string and byte helpers. A null worker, or one that does not
    /// report progress, reports nothing.
    /// </summary>
    public static class Extensions
    {
        public static void ReportLog(this BackgroundWorker worker, string module, LogEntryStatus status, string message, params object[] args)
        {
            // Log entries are always reported with progress 0.
            worker.ReportLogProgress(0, module, status, message, args);
        }

        public static void ReportLogProgress(this BackgroundWorker worker, int progress, string module, LogEntryStatus status, string message, params object[] args)
        {
            // ReportProgress throws when the worker does not report progress. The log entry
            // travels as the UserState.
            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(progress, new LogEntry(module, status, message, args));
        }

        public static void ReportFormat(this BackgroundWorker worker, string template, params object[] options)
        {
            worker.ReportFormatProgress(0, template, options);
        }

        public static void ReportFormatProgress(this BackgroundWorker worker, int progress, string template, params object[] options)
        {
            // Formatting happens only inside the check, so a bad template throws only on a worker
            // that reports progress.
            if (worker != null && worker.WorkerReportsProgress)
                worker.ReportProgress(progress, String.Format(template, options));
        }

        public static StringBuilder AppendFormatLine(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }

        /// <summary>
        /// The comparison decides case and culture. An empty value is always found, at index 0.
        /// </summary>
        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            return source.IndexOf(value, comparison) >= 0;
        }

        public static string BytesArrayToString(this byte[] data)
        {
            return ConversionHelper.BytesArrayToString(data, 0);
        }

        public static string BytesArrayToStringNoSpace(this byte[] data)
        {
            return ConversionHelper.BytesArrayToStringNoSpace(data);
        }

        public static string BytesArrayToStringAscii(this byte[] data)
        {
            return ConversionHelper.BytesArrayToStringAscii(data);
        }

        /// <summary>
        /// The items from start up to end (excluded), fewer when the array ends before.
        /// </summary>
        public static IEnumerable<T> Part<T>(this T[] array, int start, int end)
        {
            // For example, start 2 and end 5 give items 2, 3 and 4. An end at or below start gives
            // nothing.
            return array.Skip(start).Take(end - start);
        }
    }
}
