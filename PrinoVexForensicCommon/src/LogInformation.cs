/*
 * Builds multi-line log4net entries from a few context properties and an optional exception, then
 * writes them at error, warning or info level. Each Write method builds the text through
 * PrepareBasicLogInfo or PrepareExceptionLogInfo, and both use FormatField to pad each label into
 * a column. For exceptions, an AggregateException is replaced by its first inner exception, and
 * the inner exception chain is then walked, with each level indented one more tab. Every Write
 * method swallows all exceptions, so a logging failure never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Data;
using log4net;

namespace PrinoVex.Forensic.Common
{
    public class LogInformation
    {
        public string CaseName { get; set; }
        public string CategoryType { get; set; }
        public string FunctionName { get; set; }
        public string ItemID { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Logs at error level. Any failure while building or writing the entry is discarded.
        /// </summary>
        public void WriteErrorLog(Exception ExceptionObj, ILog Logger)
        {
            try
            {
                Logger.Error(PrepareExceptionLogInfo(ExceptionObj, Logger));
            }
            catch
            {
            }
        }

        public void WriteWarningLog(Exception ExceptionObj, ILog Logger)
        {
            try
            {
                Logger.Warn(PrepareExceptionLogInfo(ExceptionObj, Logger));
            }
            catch
            {
            }
        }

        public void WriteInfoLog(ILog Logger)
        {
            try
            {
                Logger.Info(PrepareBasicLogInfo());
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Starts with an empty line so the fields begin below log4net's own prefix. Optional
        /// fields are skipped when null or empty. Msg is always appended, but FormatField returns
        /// "" for an empty Message, so that case leaves a blank line.
        /// </summary>
        private StringBuilder PrepareBasicLogInfo()
        {
            StringBuilder LogInfo = new StringBuilder(1024);

            LogInfo.AppendLine("");

            if (!string.IsNullOrEmpty(CaseName))
                LogInfo.AppendLine(FormatField("CaseName", CaseName));

            if (!string.IsNullOrEmpty(CategoryType))
                LogInfo.AppendLine(FormatField("Type", CategoryType));

            if (!string.IsNullOrEmpty(FunctionName))
                LogInfo.AppendLine(FormatField("FName", FunctionName));

            if (!string.IsNullOrEmpty(ItemID))
                LogInfo.AppendLine(FormatField("ItemID", ItemID));

            LogInfo.AppendLine(FormatField("Msg", Message));

            return LogInfo;
        }

        /// <summary>
        /// If anything throws, the catch returns what was built so far, or null if
        /// PrepareBasicLogInfo itself failed.
        /// </summary>
        private StringBuilder PrepareExceptionLogInfo(Exception ExceptionObj, ILog Logger)
        {
            StringBuilder LogInfo = null;

            try
            {
                LogInfo = PrepareBasicLogInfo();

                if (ExceptionObj != null)
                {
                    AggregateException AggregateExceptionObj = ExceptionObj as AggregateException;
                    // Only the first inner exception of an AggregateException is logged. Any
                    // sibling inner exceptions are dropped.
                    if (AggregateExceptionObj != null)
                        ExceptionObj = AggregateExceptionObj.InnerException;

                    string DetailErr = GetDetailsErrorMessage(ExceptionObj);
                    // Combines the message with the reflected error code, e.g. "Access denied, 5".
                    // When no code is found, the message is used alone.
                    DetailErr = (DetailErr == null) ? ExceptionObj.Message : ExceptionObj.Message + ", " + DetailErr; 

                    if (!string.IsNullOrEmpty(ExceptionObj.Message))
                        LogInfo.AppendLine(FormatField("ExcMsg", DetailErr.Replace("\r\n", ", ")));

                    if (!string.IsNullOrEmpty(ExceptionObj.StackTrace))
                        LogInfo.AppendLine(FormatField("Stack", ExceptionObj.StackTrace?.Replace("\r\n", ", ")));

                    Exception InnerExceptionObj = GetInnerException(ExceptionObj);
                    string Tab = "\t";
                    // Each level of the chain gets one more leading tab. The first inner exception
                    // gets "\t" on top of FormatField's own tab.
                    while (InnerExceptionObj != null)
                    {
                        LogInfo.AppendLine("");

                        string InnerDetailErr = GetDetailsErrorMessage(InnerExceptionObj);
                        InnerDetailErr = (InnerDetailErr == null) ? InnerExceptionObj.Message : InnerExceptionObj.Message + ", " + InnerDetailErr;

                        if (!string.IsNullOrEmpty(InnerExceptionObj.Message))
                            LogInfo.AppendLine(Tab + FormatField("ExcMsg", InnerDetailErr.Replace("\r\n", ", ")));

                        if (!string.IsNullOrEmpty(InnerExceptionObj.StackTrace))
                            LogInfo.AppendLine(Tab + FormatField("Stack", InnerExceptionObj.StackTrace?.Replace("\r\n", ", ")));

                        InnerExceptionObj = GetInnerException(InnerExceptionObj);
                        // An AggregateException found inside the chain is unwrapped to its first
                        // inner exception, the same way as at the top level.
                        AggregateExceptionObj = InnerExceptionObj as AggregateException;
                        if (AggregateExceptionObj != null)
                            InnerExceptionObj = AggregateExceptionObj.InnerException;

                        Tab += "\t";
                    }
                }
            }
            catch
            {
            }

            return LogInfo;
        }

        /// <summary>
        /// The name is left-aligned and padded to 8 characters, e.g. ("Msg", " x ") gives "\tMsg
        /// : x". The value is trimmed, and a null or empty value yields "".
        /// </summary>
        private static string FormatField(string Name, string Value)
        {
            if (!string.IsNullOrEmpty(Value))
                return string.Format("\t{0,-8}", Name) + ": " + Value.Trim();

            return "";
        }

        /// <summary>
        /// Looks for a public field named "Error" on the runtime exception type and returns its
        /// ErrorCode as text. It returns null when the field is absent or its value is null.
        /// </summary>
        private string GetDetailsErrorMessage(Exception ExceptionObj)
        {
            if (ExceptionObj.GetType().GetField("Error") != null)
            {
                Error ErrorObj = (Error)ExceptionObj.GetType().GetField("Error").GetValue(ExceptionObj);
                return (ErrorObj != null) ? ErrorObj.ErrorCode.ToString() : null;
            }

            return null;

        }

        private Exception GetInnerException(Exception ExceptionObj)
        {
            return ExceptionObj.InnerException;
        }
    }
}
