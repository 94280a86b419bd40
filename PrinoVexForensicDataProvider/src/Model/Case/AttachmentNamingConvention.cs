/*
 * Holds attachment-output settings as a plain mutable object: five flags, a delimiter, an
 * extension exclude list and a BatesNumber. Each is a get/set property over a private backing
 * field, with no validation or derived logic. Defaults come from the field initializers. A new
 * instance has every flag off except AttachOnPin, uses "_" as the delimiter, and leaves both
 * reference-typed members null. The backing fields are hidden from the debugger, so inspecting an
 * instance shows only the properties.
 */
using System.Diagnostics;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class AttachmentNamingConvention
    {
        /// <summary>
        /// NEVER REMOVE THIS LINE.
        /// </summary>
        public AttachmentNamingConvention()
        {
        }

        public bool ApplyAttachmentNamingConvention
        {
            get
            {
                return m_ApplyAttachmentNamingConvention;
            }
            set
            {
                m_ApplyAttachmentNamingConvention = value;
            }
        }

        public bool AppendAttachtoPdf
        {
            get
            {
                return m_AppendAttachtoPdf;
            }
            set
            {
                m_AppendAttachtoPdf = value;
            }
        }

        public bool SaveAttachNativeFormat
        {
            get
            {
                return m_SaveAttachNativeFormat;
            }
            set
            {
                m_SaveAttachNativeFormat = value;
            }
        }

        public bool AttachOnPin
        {
            get
            {
                return m_AttachOnPin;
            }
            set
            {
                m_AttachOnPin = value;
            }
        }

        /// <summary>
        /// Stored as a single string with no parsing here, so the separator format is decided by
        /// whoever reads it; it is null until set.
        /// </summary>
        public string AttachmentExtensionExcludeList
        {
            get
            {
                return m_AttachmentExtensionExcludeList;
            }
            set
            {
                m_AttachmentExtensionExcludeList = value;
            }
        }

        public string Delimiter
        {
            get
            {
                return m_Delimiter;
            }
            set
            {
                m_Delimiter = value;
            }
        }

        /// <summary>
        /// Set independently of ApplyBatesNumbering, and nothing here keeps the two in step, so
        /// that flag can be true while this is still null.
        /// </summary>
        public BatesNumber BatesNumber
        {
            get
            {
                return m_BatesNumber;
            }
            set
            {
                m_BatesNumber = value;
            }
        }

        public bool ApplyBatesNumbering
        {
            get
            {
                return m_ApplyBatesNumbering;
            }
            set
            {
                m_ApplyBatesNumbering = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_ApplyAttachmentNamingConvention = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_AppendAttachtoPdf = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_SaveAttachNativeFormat = false;

        /// <summary>
        /// The only flag that starts true, so this behavior stays on unless a caller turns it off.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_AttachOnPin = true;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_AttachmentExtensionExcludeList;

        /// <summary>
        /// Default separator; the setter accepts null or an empty string without complaint.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Delimiter = "_";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private BatesNumber m_BatesNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_ApplyBatesNumbering = false;
    }
}
