/*
 * Entity for a file-level scan record, mapped to the "File" table, that holds a user id, a file
 * path, a scan status and a list of errors. The error list is not a column of its own. It is
 * stored through m_Error: reading that property turns Errors into JSON, and writing it parses the
 * column text back into Errors.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    [Table("File")]
    public class File : BaseEntity
    {
        private long _userID;
        private string _filePath;
        private ExecutionStatus _scanStatus;
        private List<Error> _errors;

        public long UserID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _userID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _userID = value;
            }
        }

        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _filePath;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _filePath = value;
            }
        }

        public ExecutionStatus ScanStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scanStatus;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scanStatus = value;
            }
        }
        /// <summary>
        /// Left out of the mapping, so the list is saved and loaded only through the ErrorJSON
        /// column below.
        /// </summary>
        [NotMapped]
        public List<Error> Errors
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _errors;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _errors = value;
            }
        }

        /// <summary>
        /// The getter serializes whatever Errors holds, so a null list is written to the column as
        /// the text "null".
        /// </summary>
        [Column("ErrorJSON")]
        public string m_Error
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return JsonConvert.SerializeObject(Errors); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Any failure while parsing is swallowed, so malformed JSON leaves Errors as it
                // was rather than throwing.
                try
                {
                    // The text "null" and empty or null text are skipped, so such a column value
                    // never replaces the current list.
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        Errors = JsonConvert.DeserializeObject<List<Error>>(value);
                    }
                }
                catch { }
            }
        }
    }
}
