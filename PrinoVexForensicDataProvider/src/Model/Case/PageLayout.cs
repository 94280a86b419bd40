/*
 * Holds page setup as plain get/set properties: orientation and paper size as strings, four margin
 * values as strings, four margin switches as booleans, header and footer text each with its own
 * on/off flag, and an internet-header flag. None of the properties validate or convert their
 * values. The string margins and their boolean counterparts are separate fields that nothing here
 * keeps consistent. PDFProperties, in the same file, only wraps one DefaultHeaderProperties
 * reference.
 */
using System.Diagnostics;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class PageLayout
    {
        /// <summary>
        /// NEVER REMOVE THIS LINE.
        /// </summary>
        public PageLayout()
        {
        }

        /// <summary>
        /// Free-form string whose default is "Portrait"; any other text is accepted unchanged.
        /// </summary>
        public string Paper_Orientation
        {
            get
            {
                return m_PaperOrientation;
            }
            set
            {
                m_PaperOrientation = value;
            }
        }

        public string Paper_Size
        {
            get
            {
                return m_PaperSize;
            }
            set
            {
                m_PaperSize = value;
            }
        }

        /// <summary>
        /// The underscore name returns the string margin m_TopMargin, while TopMargin without the
        /// underscore is a separate bool backed by m_TopMargin1, so editing one does not change the
        /// other.
        /// </summary>
        public string Top_Margin
        {
            get
            {
                return m_TopMargin;
            }
            set
            {
                m_TopMargin = value;
            }
        }

        public string Bottom_Margin
        {
            get
            {
                return m_BottomMargin;
            }
            set
            {
                m_BottomMargin = value;
            }
        }

        public string Left_Margin
        {
            get
            {
                return m_LeftMargin;
            }
            set
            {
                m_LeftMargin = value;
            }
        }

        public string Right_Margin
        {
            get
            {
                return m_RightMargin;
            }
            set
            {
                m_RightMargin = value;
            }
        }

        public bool ShowInternetHeader
        {
            get
            {
                return m_ShowInternetHeader;
            }
            set
            {
                m_ShowInternetHeader = value;
            }
        }

        /// <summary>
        /// Stored independently of IsHeaderText, so text can be present while that flag is false,
        /// and the reverse.
        /// </summary>
        public string HeaderText
        {
            get
            {
                return m_HeaderText;
            }
            set
            {
                m_HeaderText = value;
            }
        }

        public string FooterText
        {
            get
            {
                return m_FooterText;
            }
            set
            {
                m_FooterText = value;
            }
        }

        /// <summary>
        /// Boolean switch stored in m_TopMargin1 that defaults to false and neither reads nor
        /// clears the Top_Margin string.
        /// </summary>
        public bool TopMargin
        {
            get
            {
                return m_TopMargin1;
            }
            set
            {
                m_TopMargin1 = value;
            }
        }

        public bool BottomMargin
        {
            get
            {
                return m_BottomMargin1;
            }
            set
            {
                m_BottomMargin1 = value;
            }
        }

        public bool LeftMargin
        {
            get
            {
                return m_LeftMargin1;
            }
            set
            {
                m_LeftMargin1 = value;
            }
        }

        public bool RightMargin
        {
            get
            {
                return m_RightMargin1;
            }
            set
            {
                m_RightMargin1 = value;
            }
        }

        public bool IsHeaderText
        {
            get
            {
                return m_IsHeaderText;
            }
            set
            {
                m_IsHeaderText = value;
            }
        }

        public bool IsFooterText
        {
            get
            {
                return m_IsFooterText;
            }
            set
            {
                m_IsFooterText = value;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_PaperOrientation = "Portrait";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_PaperSize = "Letter";

        /// <summary>
        /// Margin strings default to empty rather than null, so readers see "" until a value is
        /// set.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_TopMargin = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_BottomMargin = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_LeftMargin = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_RightMargin = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_ShowInternetHeader = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_HeaderText = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_FooterText = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_TopMargin1 = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_BottomMargin1 = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_LeftMargin1 = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_RightMargin1 = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_IsHeaderText = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_IsFooterText = false;
    }

    /// <summary>
    /// Carries only the per-kind header lists; WorkloadHeaderProperties stays null until assigned
    /// because nothing here creates it.
    /// </summary>
    public class PDFProperties
    {
        /// <summary>
        /// NEVER REMOVE THIS LINE
        /// </summary>
        public PDFProperties()
        {
        }

        public DefaultHeaderProperties WorkloadHeaderProperties
        {
            get
            {
                return m_WorkloadHeaderProperties;
            }
            set
            {
                m_WorkloadHeaderProperties = value;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DefaultHeaderProperties m_WorkloadHeaderProperties;
    }
}
