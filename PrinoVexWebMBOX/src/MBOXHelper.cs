/*
 * Static helpers for reading mailbox data: a file size lookup, a parent path from a
 * slash-separated path, cleanup of folder names carrying encoded-word markers, and
 * quoted-printable decoding into a string in a chosen charset. The methods don't call each other.
 * GetFileSize also stores the last size it found in a shared static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Exp = PrinoVex.Web.Common.ProviderException;

namespace PrinoVex.Web.MBOX
{
    public class MBOXHelper
    {
        /// <summary>
        /// Holds the size from the last GetFileSize call that found its file. It is -1 until then
        /// and is not reset when a later lookup fails. Being static, it is shared across all
        /// callers.
        /// </summary>
        public static long FileSize = -1;
        /// <summary>
        /// 1 MiB, that is 1048576 bytes.
        /// </summary>
        public const int BufferSize = 1048576;
        public static bool FolderFound = false;

        /// <summary>
        /// Returns -1 for a null or empty path or a missing file. Errors raised while reading the
        /// length are wrapped in a ProviderException with GeneralError.
        /// </summary>
        public static long GetFileSize(string SourceFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(SourceFilePath))
                {
                    return -1;
                }

                if (File.Exists(SourceFilePath))
                {
                    FileInfo info = new FileInfo(SourceFilePath);
                    FileSize = info.Length;
                    return FileSize;
                }

                return -1;
            }
            catch (Exception ex)
            {
                throw new Exp("Error in get file size", new Common.Error(Common.ErrorCode.GeneralError, ex));
            }
        }

        public static string GetParent(string FolderPath)
        {
            string Parent = null;
            // Backslashes become slashes first, so "a\b\c" gives "a/b", and the result always uses
            // forward slashes. A name with no slash, such as "Inbox", gives "ROOT". A null path
            // throws NullReferenceException.
            string Entry = FolderPath.Replace("\\", "/");
            if (Entry.LastIndexOf("/") < 0)
                Parent = "ROOT";
            else
                Parent = Entry.Substring(0, Entry.LastIndexOf("/"));

            return Parent;
        }

        public static string CheckFolderName(string FolderName)
        {
            try
            {
                // Replacements run in order, and each sees the result of the earlier ones. Tracing
                // "=?utf-8?Q?Sent?=": the "=?utf-8?Q" removal leaves "?Sent?=", then "?=" becomes
                // "=", giving "?Sent=". The final "?" removal then gives "Sent=". All spaces are
                // removed as well.
                FolderName = FolderName.Replace("\r\n", "");
                FolderName = FolderName.Replace("=?utf-8?Q", "");
                FolderName = FolderName.Replace("=?utf-8?B?", "");
                FolderName = FolderName.Replace("?=", "=");
                FolderName = FolderName.Replace("=?utf-8?Q?", "");
                FolderName = FolderName.Replace(@"=\?utf-8\?B\?", "");
                FolderName = FolderName.Replace(@"=\?utf-8\?Q\?", "");
                FolderName = FolderName.Replace(@"\?", "");
                FolderName = FolderName.Replace("\r", "");
                FolderName = FolderName.Replace("\t", "");
                FolderName = FolderName.Replace(" =//?utf-8//?Q//?", "");
                FolderName = FolderName.Replace(@"\?", "");
                FolderName = FolderName.Replace("utf-8Q", "");
                FolderName = FolderName.Replace("�", "");
                FolderName = FolderName.Replace(" =//?utf-8//?Q//?", "");
                FolderName = FolderName.Replace(@"\?", "");
                FolderName = FolderName.Replace("utf-8Q", "");
                FolderName = FolderName.Replace(" ", "");
                FolderName = FolderName.Replace("?", "");
                // Strips one trailing double quote, then one leading double quote, then one
                // leading single quote, so "\"Drafts\"" becomes Drafts.
                if (FolderName.EndsWith("\""))
                {
                    FolderName = FolderName.Substring(0, FolderName.Length - 1);
                }
                if (FolderName.StartsWith("\""))
                {
                    FolderName = FolderName.Substring(1, FolderName.Length - 1);
                }
                if (FolderName.StartsWith("'"))
                {
                    FolderName = FolderName.Substring(1, FolderName.Length - 1);
                }
                return FolderName;
            }
            catch (Exception)
            {
                // Returns the name as far as it had been cleaned when the exception occurred. A
                // null input reaches this point and comes back as null.
                return FolderName;
            }
        }

        /// <summary>
        /// Quoted-printable decoding. An "=XX" with two hex digits becomes that byte, and any other
        /// character adds its low byte. The bytes are then read in bodycharset, or in UTF-8 when it
        /// is null or empty. For example, "caf=C3=A9" gives bytes 63 61 66 C3 A9, which read as
        /// UTF-8 give "café".
        /// </summary>
        public static string Decode(string input, string bodycharset)
        {
            int i = 0;
            List<Byte> b = new List<byte>();
            try
            {
                while (i < input.Length)
                {
                    // A soft line break "=\r\n" is dropped. An "=" without two hex digits after
                    // it is kept as a literal character.
                    if ((input[i] == '=') && (i + 2 < input.Length) && (input[i + 1] == '\r') &&
                        (input[i + 2] == '\n'))
                    {
                        i += 3;
                    }
                    else if (input[i] == '=' && i + 2 < input.Length &&
                        Uri.IsHexDigit(input[i + 1]) && Uri.IsHexDigit(input[i + 2]))
                    {
                        // Two hex digits give a value from 0 to 255, so the byte conversion stays
                        // in range; for example, "=3D" adds 0x3D.
                        byte bval = Convert.ToByte(Convert.ToInt32(input.Substring(i + 1, 2), 16));
                        b.Add(bval);
                        i += 3;
                    }
                    else { b.Add((byte)input[i]); i++; }
                }
            }
            catch (Exception)
            {
                // Bytes collected before a failure are still decoded, in UTF-8 here or in
                // bodycharset below. A null input therefore yields an empty string when no charset
                // is given.
                if (string.IsNullOrEmpty(bodycharset))
                {
                    return Encoding.UTF8.GetString(b.ToArray());
                }
            }
            if (string.IsNullOrEmpty(bodycharset))
            {
                return Encoding.UTF8.GetString(b.ToArray());
            }
            // ISO-2022-JP is decoded by its own name.
            if (string.Compare(bodycharset, "ISO-2022-JP", true) == 0)
            {
                return Encoding.GetEncoding("ISO-2022-JP").GetString(b.ToArray());
            }
            // Encoding.GetEncoding throws for a charset name it does not recognise, and that
            // exception is not caught here.
            return Encoding.GetEncoding(bodycharset).GetString(b.ToArray());
        }
    }
}
