/*
 * Plain case settings objects: naming-convention and Bates-numbering options, PST export mode,
 * per-item-kind duplicate exclusion by hash, header name/value pairs and PDF output options. They
 * carry no logic beyond constructor defaults. BatesNumber is reached from two places,
 * NamingConventionProperties.BatesNumbers and PDFSettings.BatesNumber, and each holds its own
 * reference. Only BatesNumber and Color have constructors, so every other reference-typed property
 * starts null and must be assigned before anything reads through it. Every auto-property accessor
 * is marked NoInlining, so the JIT keeps each get and set as a real call instead of folding it
 * into the caller.
 */
using PrinoVex.Forensic.Common;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    /// <summary>
    /// Name/value pair with no constructor, so both strings are null until a caller sets them.
    /// </summary>
    public class NamingConventionProperty
    {
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }

    /// <summary>
    /// Groups the parts that make up a naming convention, with an optional Bates numbering block
    /// attached through BatesNumbers.
    /// </summary>
    public class NamingConventionProperties
    {
        /// <summary>
        /// No initializer exists, so the list is null on a new instance; callers must create it
        /// before adding entries.
        /// </summary>
        public List<string> NamingConventionsProperties
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Delimiter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string DateTimeFormat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Prefix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Suffix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// NamingConventionType is declared outside this code, and its default is whatever its zero
        /// value is.
        /// </summary>
        public NamingConventionType NamingConventionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Not created here, so it stays null unless a BatesNumber is assigned, unlike the strings
        /// on BatesNumber itself, which default to empty.
        /// </summary>
        public BatesNumber BatesNumbers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }

    /// <summary>
    /// Bates numbering and stamp layout options; the constructor gives every member except Color a
    /// known starting value.
    /// </summary>
    public class BatesNumber
    {
        public int Incrementby
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public int BatesStartNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public int NumberOfDigits
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// A public field rather than an auto-property, so it can be passed by ref, and it is long
        /// while the start number and increment are int.
        /// </summary>
        public long NamingConventionCurrentBatesNumber;

        public bool BatesNumberOfDigitIsOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public bool BatesNumbering
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public Position BatesNumberPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public Position DateStampPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string DateTimeFormat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string FontType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public int FontSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public Color Color
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Prefix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Suffix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public bool CheckDateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Resets numbering to off with zero start, step and digit count, places both stamps at
        /// Position.TOP_LEFT, and sets every string to empty.
        /// </summary>
        public BatesNumber()
        {
            Incrementby = 0;
            BatesStartNumber = 0;
            NumberOfDigits = 0;
            NamingConventionCurrentBatesNumber = 0;
            BatesNumberOfDigitIsOn = false;
            BatesNumbering = false;
            BatesNumberPosition = Position.TOP_LEFT;
            DateStampPosition = Position.TOP_LEFT;
            // Empty rather than null, so code that reads these strings on a fresh instance gets ""
            // and not a null reference.
            DateTimeFormat = "";
            FontType = "";
            // The only non-zero numeric default here: a new instance reports font size 8 even
            // though FontType is empty.
            FontSize = 8;
            Prefix = "";
            Suffix = "";
            // Color is not assigned in this constructor, so BatesNumber.Color is null until a
            // Color is set.
            CheckDateTime = false;
        }
    }

    /// <summary>
    /// Four int channels held as public fields with no range checks, so any int can be stored in
    /// them.
    /// </summary>
    public class Color
    {
        public int alpha;
        public int red;
        public int green;
        public int blue;

        /// <summary>
        /// Defaults to alpha 1, red 255, green 0, blue 0; the fields are plain ints, so alpha here
        /// is 1, not 255.
        /// </summary>
        public Color()
        {
            alpha = 1;
            red = 255;
            green = 0;
            blue = 0;
        }
    }
    /// <summary>
    /// Wraps only the PST export mode, which starts at the zero value of PSTExportMode since there
    /// is no constructor.
    /// </summary>
    public class PSTSettings
    {
        public PSTExportMode PSTExportMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }

    /// <summary>
    /// One duplicate-exclusion setting per item kind (mail, calendar, chat, call, SMS); each starts
    /// null and must be assigned before its flags can be read.
    /// </summary>
    public class ExcludeDuplicateParams
    {
        public ExcludeDuplicateProperty MailProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ExcludeDuplicateProperty CalendarProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ExcludeDuplicateProperty ChatProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ExcludeDuplicateProperty CallProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ExcludeDuplicateProperty SmsProperty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Nested type, so code outside must name it
        /// ExcludeDuplicateParams.ExcludeDuplicateProperty; each bool defaults to false, so no hash
        /// is selected until set.
        /// </summary>
        public class ExcludeDuplicateProperty
        {
            public bool MD5
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public bool SHA1
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }

            public bool SHA256
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                set;
            }
        }
    }

    /// <summary>
    /// Same shape as NamingConventionProperty but a separate type, so the two are not
    /// interchangeable without copying the fields.
    /// </summary>
    public class HeaderProperties
    {
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
    /// <summary>
    /// PDF output options; none of the four members is created here, so a new instance has all of
    /// them null, including its BatesNumber.
    /// </summary>
    public class PDFSettings
    {
        public PageLayout PageLayout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public PDFProperties PDFProperties
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public AttachmentNamingConvention AttachmentNamingConvention
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public BatesNumber BatesNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
