/*
 * Builds CSV text in memory. Callers escape values with StringToCSVCell, join them into a row and
 * append it with WriteCSVRow. GetStreamAndClose then hands over the accumulated stream and starts
 * a fresh one for the next file. Rows are encoded with Encoding.ASCII, so characters outside ASCII
 * are replaced with '?'.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text;

namespace PrinoVex.Web.ExecutionService.Services {
    public class CSVService : ICSVService {
        public MemoryStream MemoryStream { get; private set; }
        readonly ILogger<CSVService> _Logger;
        public CSVService(ILogger<CSVService> logger) 
        {
            MemoryStream = new MemoryStream();
            _Logger = logger;
        }

        /// <summary>
        /// Null or empty input gives an empty cell. A value containing a comma, quote, CR or LF is
        /// wrapped in quotes with each quote doubled, so a"b,c becomes "a""b,c".
        /// </summary>
        public string StringToCSVCell(string inputstring) {
            if (string.IsNullOrEmpty(inputstring))
            {
                return string.Empty;
            }
            bool mustQuote = (inputstring.Contains(",") || inputstring.Contains("\"") || inputstring.Contains("\r") || inputstring.Contains("\n"));
            if (mustQuote)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"");
                foreach (char nextChar in inputstring)
                {
                    sb.Append(nextChar);
                    if (nextChar == '"')
                    {
                        sb.Append("\"");
                    }
                }
                sb.Append("\"");
                return sb.ToString();
            }
            return inputstring;
        }

        /// <summary>
        /// Each row ends with Environment.NewLine, so the line ending depends on the host OS.
        /// </summary>
        public void WriteCSVRow (string Row) {
            Row += Environment.NewLine;
            byte[] b = Encoding.ASCII.GetBytes(Row);
            MemoryStream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// The finally block replaces the field after the return value is taken, so the caller owns
        /// the old stream. Its Position is left at the end, so a reader must seek to 0 first.
        /// </summary>
        public MemoryStream GetStreamAndClose () {
            try {
                return MemoryStream;
            }
            finally {
                this.MemoryStream = new MemoryStream();
            }
        }

        /// <summary>
        /// Only the current stream is disposed here. Streams already handed out by
        /// GetStreamAndClose are left to their callers.
        /// </summary>
        ~CSVService () {
            try {
                if (MemoryStream != null) {
                    MemoryStream.Dispose();
                }
            }
            catch (Exception ex) {
                _Logger.LogError($"CSVService:DISPOSE: Exception: {ex}");
            }
        }
    }
}
