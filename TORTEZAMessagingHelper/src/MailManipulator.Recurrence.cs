/*
 * Builds an English sentence describing how an appointment or task repeats, and stores it on that
 * item. SetRecurrenceString accepts either item type and reads its start and end times and its
 * recurrence object. It then branches on the pattern name (daily, weekly, monthly, yearly), on
 * whether an end date exists, and on the interval, to pick a sentence template. Weekly day lists
 * pass through MapWeekDays. Monthly ordinal-weekday patterns pass through getWeekDays and, when
 * their ordinal text is missing, GetStringFromNumber. Exceptions are caught inside these methods
 * rather than passed to the caller.
 */
using System;
using TORTEZA.SysMessagingItems;
using log4net;

namespace TORTEZA.MessagingHelper
{
    public partial class MailManipulator
    {
        /// <summary>
        /// Takes the item as object so one routine serves both appointments and tasks; the
        /// reference itself is never reassigned, only the item it points to is updated. An item of
        /// any other type leaves both typed locals null, so nothing is read and nothing is written.
        /// </summary>
        public void SetRecurrenceString(ref object p_objAppointmentItem)
        {
            Recurrence oRecurrence = null;
            string sRecurrenceString = null;
            DateTime dtStartdate, dtEndDate;
            Daily oDaily = null;
            Weekly oWeekly = null;
            Monthly oMonthly = null;
            Yearly oYearly = null;
            string sTimeFormat = null;
            AppointmentItem oApptSysItem = null;
            TaskItem pTaskItem = null;
                       
            try
            {
                // At most one of the typed locals is set here, and the later branches test them in
                // the same order, appointment first.
                if (p_objAppointmentItem is AppointmentItem)
                    oApptSysItem = (AppointmentItem)p_objAppointmentItem;
                else if (p_objAppointmentItem is TaskItem)
                        pTaskItem = (TaskItem)p_objAppointmentItem;
            }
            catch (Exception err)
            {
                
            }
            try
            {
                if (oApptSysItem != null)
                {
                    // The time range uses the current culture's short time format, e.g. a 9:00 to
                    // 10:00 meeting gives something like "9:00 AM to 10:00 AM"; this text ends
                    // every sentence built below.
                    sTimeFormat = oApptSysItem.Start.ToShortTimeString() + " to " + oApptSysItem.End.ToShortTimeString();
                    oRecurrence = oApptSysItem.RecurrenceObject;
                }
                else if (pTaskItem != null)
                {
                    sTimeFormat = pTaskItem.StartDate.ToShortTimeString() + " to " + pTaskItem.EndDate.ToShortTimeString();
                    oRecurrence = pTaskItem.ObjectRecurrence;
                }

                // With no recurrence object no branch runs and sRecurrenceString stays null, yet
                // null is still written to the item at the end, replacing any earlier text.
                if (oRecurrence != null)
                {
                    dtStartdate = oRecurrence.RecurrenceStartDate;
                    // The pattern is matched by its ToString name, lower-cased, so letter case
                    // does not matter; a name other than the four handled here leaves the string
                    // null.
                    string s = oRecurrence.RecurrencePattern.ToString();
                    if (s.ToLower().Equals("daily"))
                    {
                        oDaily = oRecurrence.DailyRecurrence;
                        // NoEndDate chooses between the open-ended templates and the "until"
                        // templates; the recurrence end date is read only in the bounded case.
                        if (oDaily.NoEndDate)
                        {
                            // The weekday flag is checked before the interval, so an every-weekday
                            // pattern never mentions a day count.
                            if (oDaily.EveryWeekDay)
                            {
                                sRecurrenceString = "Occurs every weekday effective " + dtStartdate.ToShortDateString() +
                                                    " from " + sTimeFormat;
                            }
                            else
                            {
                                // An interval of 1 or less gives "every day"; an interval of 3
                                // gives "Occurs every 3 days effective ..." followed by the start
                                // date and time range.
                                int intervalDaily = oDaily.Interval;
                                if (intervalDaily > 1)
                                    sRecurrenceString = "Occurs every " + intervalDaily.ToString() + " days effective " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                else
                                    sRecurrenceString = "Occurs every day effective " + dtStartdate.ToShortDateString() +
                                                        " from " + sTimeFormat;
                            }
                        }
                        else
                        {
                            // Same three templates as the open-ended case, each with "until" and
                            // the end date inserted before the time range.
                            dtEndDate = oRecurrence.RecurrenceEndDate;
                            if (oDaily.EveryWeekDay)
                            {
                                sRecurrenceString = "Occurs every weekday effective " + dtStartdate.ToShortDateString() +
                                                    " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                            }
                            else
                            {
                                int intervalDaily = oDaily.Interval;
                                if (intervalDaily > 1)
                                    sRecurrenceString = "Occurs every " + intervalDaily.ToString() + " days effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                else
                                    sRecurrenceString = "Occurs every day effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                            }
                        }
                    }
                    else if (s.ToLower().Equals("weekly"))
                    {
                        oWeekly = oRecurrence.WeeklyRecurrence;
                        int intervalA = oWeekly.Interval;
                        string strWeekDays = oWeekly.WeekDays;
                        // The raw day list is rewritten in place before it is spliced into the
                        // sentence, e.g. "1;3;5" becomes "Monday,Wednesday and Friday".
                        MapWeekDays(ref strWeekDays);
                        if (oWeekly.NoEndDate)
                        {
                            // With interval 2 the text reads "Occurs every 2 weeks on
                            // Monday,Wednesday and Friday effective ..."; with interval 1 the day
                            // names follow "every" directly.
                            if (intervalA > 1)
                                sRecurrenceString = "Occurs every " + intervalA.ToString() + " weeks on " +
                                                    strWeekDays
                                                    + " effective " + dtStartdate.ToShortDateString() + " from " +
                                                    sTimeFormat;
                            else
                                sRecurrenceString = "Occurs every " + strWeekDays + " effective " +
                                                    dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                        }
                        else
                        {
                            dtEndDate = oRecurrence.RecurrenceEndDate;
                            if (intervalA > 1)
                                sRecurrenceString = "Occurs every " + intervalA.ToString() + " weeks on " +
                                                    strWeekDays
                                                    + " effective " + dtStartdate.ToShortDateString() + " until " +
                                                    dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                            else
                                sRecurrenceString = "Occurs every " + strWeekDays + " effective " +
                                                    dtStartdate.ToShortDateString() + " until " +
                                                    dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                        }

                    }
                    else if (s.ToLower().Equals("monthly"))
                    {
                        oMonthly = oRecurrence.MonthlyRecurrence;
                        // MonthlyByDay selects the fixed day-of-month templates and MonthlyByMonth
                        // the ordinal-plus-weekday templates; any other subtype leaves the string
                        // null.
                        RecSubType recSubType = oMonthly.RecSubType;
                        int intervalM = oMonthly.Interval;
                        if (oMonthly.NoEndDate)
                        {
                            if (recSubType == RecSubType.MonthlyByDay)
                            {
                                if (intervalM > 1)
                                {
                                    // DayOfMonth 15 with interval 2 gives "Occurs day 15 of every
                                    // 2 months effective ..." followed by the start date and time
                                    // range.
                                    sRecurrenceString = "Occurs day " + oMonthly.DayOfMonth + " of every "
                                                        + intervalM.ToString() + " months effective " +
                                                        dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                }
                                else
                                {
                                    sRecurrenceString = "Occurs day " + oMonthly.DayOfMonth + " of every months effective " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                }

                            }
                            else if (recSubType == RecSubType.MonthlyByMonth)
                            {
                                if (oMonthly.RepeatforUnit == null)
                                {
                                    // The ordinal word is derived from the numeric Week and stored
                                    // back on the monthly object, so later calls on the same item
                                    // find it set and skip this lookup.
                                    oMonthly.RepeatforUnit = GetStringFromNumber(oMonthly.Week);
                                }
                                if (intervalM > 1)
                                {
                                    string WeekDays = "";
                                    // getWeekDays turns Week_Day into readable day names, or
                                    // collapses it to "Weekday", "Weekend" or "Day", before it is
                                    // placed after the ordinal word.
                                    WeekDays = getWeekDays(oMonthly.Week_Day);
                                    sRecurrenceString = "Occurs the " + oMonthly.RepeatforUnit + " " +
                                                        WeekDays + " of every " + intervalM.ToString() +
                                                        " months effective " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                }
                                else
                                {
                                    string WeekDays = "";
                                    WeekDays = getWeekDays(oMonthly.Week_Day);
                                    sRecurrenceString = "Occurs the " + oMonthly.RepeatforUnit + " " + WeekDays + " of every  months effective  " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                }
                            }
                        }
                        else
                        {
                            // The bounded monthly branch mirrors the open-ended one, adding
                            // "until" and the end date before the time range.
                            dtEndDate = oRecurrence.RecurrenceEndDate;
                            if (recSubType == RecSubType.MonthlyByDay)
                            {
                                if (intervalM > 1)
                                {
                                    sRecurrenceString = "Occurs day " + oMonthly.DayOfMonth + " of every " + intervalM.ToString() + " months effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                }
                                else
                                {
                                    sRecurrenceString = "Occurs day " + oMonthly.DayOfMonth + " of every  months effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                }

                            }
                            else if (recSubType == RecSubType.MonthlyByMonth)
                            {
                                if (oMonthly.RepeatforUnit == null)
                                {
                                    oMonthly.RepeatforUnit = GetStringFromNumber(oMonthly.Week);
                                }
                                if (intervalM > 1)
                                {
                                    string WeekDays = "";
                                    WeekDays = getWeekDays(oMonthly.Week_Day);
                                    sRecurrenceString = "Occurs the " + oMonthly.RepeatforUnit + " " +
                                                        WeekDays + " of every " + intervalM.ToString() + " months effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                }
                                else
                                {
                                    string WeekDays = "";
                                    WeekDays = getWeekDays(oMonthly.Week_Day);
                                    sRecurrenceString = "Occurs the " + oMonthly.RepeatforUnit + " " + WeekDays + " of every  months effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                }

                            }
                        }
                    }
                    else if (s.ToLower().Equals("yearly"))
                    {
                        oYearly = oRecurrence.YearlyRecurrence;
                        int intervalY = oYearly.Interval;
                        // Yearly patterns reuse the MonthlyByDay subtype to select the fixed-date
                        // template; every other subtype falls through to the ordinal-weekday
                        // templates.
                        RecSubType recSubType = oYearly.RecSubType;

                        if (oYearly.NoEndDate)
                        {
                            if (recSubType == RecSubType.MonthlyByDay)
                            {
                                // The month enum's name is followed by the day number, giving
                                // "Occurs every <month> <day> effective ..." followed by the start
                                // date and time range.
                                sRecurrenceString = "Occurs every " + oYearly.MonthOfYearEnum.ToString() + " " + oYearly.DayOfMonth + " effective " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                            }
                            else
                            {
                                // The enum values are compared by their names; when the weekday
                                // value is the Day member, the sentence reads "Occurs the <week>
                                // Day of <month>" instead of naming a weekday.
                                if (oYearly.WeekDaysEnum.ToString() == WeekDays.Day.ToString())
                                {
                                    sRecurrenceString = "Occurs the " + oYearly.WeekEnum.ToString() + " Day of " + oYearly.MonthOfYearEnum.ToString() + " effective " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                }
                                else
                                {
                                    sRecurrenceString = "Occurs the " + oYearly.WeekEnum.ToString() + " " + oYearly.WeekDaysEnum.ToString() + " of " + oYearly.MonthOfYearEnum.ToString() + " effective " + dtStartdate.ToShortDateString() + " from " + sTimeFormat;
                                }
                            }
                        }
                        else
                        {
                            // Bounded yearly case: the same choice of templates, with "until" and
                            // the end date added.
                            dtEndDate = oRecurrence.RecurrenceEndDate;
                            if (recSubType == RecSubType.MonthlyByDay)
                            {
                                sRecurrenceString = "Occurs every " + oYearly.MonthOfYearEnum.ToString() + " " + oYearly.DayOfMonth + " effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                            }
                            else
                            {
                                if (oYearly.WeekDaysEnum.ToString() == WeekDays.Day.ToString())
                                {
                                    sRecurrenceString = "Occurs the " + oYearly.WeekEnum.ToString() + " Day of " + oYearly.MonthOfYearEnum.ToString() + " effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                }
                                else
                                {
                                    sRecurrenceString = "Occurs the " + oYearly.WeekEnum.ToString() + " " + oYearly.WeekDaysEnum.ToString() + " of " + oYearly.MonthOfYearEnum.ToString() + " effective " + dtStartdate.ToShortDateString() + " until " + dtEndDate.ToShortDateString() + " from " + sTimeFormat;
                                }
                            }

                        }
                    }
                }
                // The result goes to the property matching the item type; this write runs even
                // when no pattern matched, so the property can be set to null.
                if (oApptSysItem != null)
                    oApptSysItem.RecurrenceString = sRecurrenceString;
                else if (pTaskItem != null)
                        pTaskItem.Recurrence = sRecurrenceString;
                
            }
            catch (Exception exc)
            {
                // Any failure while reading the recurrence or building the text is logged with the
                // class and method name and not rethrown; if it happens before the write above,
                // the item keeps its previous value.
                m_objLogFile.Error(CLASS_NAME + " ===> SetRecurrenceString ",exc);
            }
            // The result is already stored on the item before these locals are cleared, so the
            // assignments do not change what the caller sees.
            oRecurrence = null;
            sRecurrenceString = null;
            oDaily = null;
            oWeekly = null;
            oMonthly = null;
            oYearly = null;
            sTimeFormat = null;
            
        }

        /// <summary>
        /// Overload for callers holding a typed appointment; it copies the reference into an object
        /// local because a ref argument must match the parameter type exactly.
        /// </summary>
        public void SetRecurrenceString(ref AppointmentItem p_objAppointmentItem)
        {
            try
            {
                Object oAppointMentTetmp = (Object)p_objAppointmentItem;


                // Passing the object local selects the object overload rather than this one, so
                // there is no recursion, and the appointment is updated through the shared
                // reference. Exceptions here are swallowed without logging.
                SetRecurrenceString(ref oAppointMentTetmp);
            }
            catch (Exception err)
            {                
            }
        }

        /// <summary>
        /// set the recurrence string for the recurrenceString property
        /// </summary>
        /// <param name="p_WeekDays"></param>
        /// <returns></returns>
        private string getWeekDays(string p_WeekDays)
        {
            string strWeedDays = "";
            try
            {
                // Input that already contains a day name, Weekday, WeekendDay or AllDay is kept as
                // it is. Anything else is treated as a ';'-separated list of tokens whose second
                // '.'-separated part is a day number. A null input fails at the first Contains, is
                // logged, and yields an empty string.
                if (!(!p_WeekDays.Contains("Monday") && !p_WeekDays.Contains("Tuesday") && !p_WeekDays.Contains("Wednesday")
                   && !p_WeekDays.Contains("Thursday") && !p_WeekDays.Contains("Friday") && !p_WeekDays.Contains("Saturday")
                   && !p_WeekDays.Contains("Sunday") && !p_WeekDays.Contains("Weekday") && !p_WeekDays.Contains("WeekendDay")) || p_WeekDays.Contains("AllDay"))
                {
                    strWeedDays = p_WeekDays;
                }
                else
                {
                    string[] arrWeekDays = p_WeekDays.Split(';');
                    foreach (string strDay in arrWeekDays)
                    {
                        string[] arrDay = strDay.Split('.');
                        // Numbers map 0 = Sunday through 6 = Saturday, each followed by ';', and
                        // other values add nothing. A token with no '.' makes arrDay[1] throw, so
                        // the catch returns only the days gathered before it, e.g. "a.1;a.3;b"
                        // yields "Monday;Wednesday".
                        switch (arrDay[1])
                        {
                            case "1":
                                strWeedDays += "Monday" + ";";
                                break;
                            case "2":
                                strWeedDays += "Tuesday" + ";";
                                break;
                            case "3":
                                strWeedDays += "Wednesday" + ";";
                                break;
                            case "4":
                                strWeedDays += "Thursday" + ";";
                                break;
                            case "5":
                                strWeedDays += "Friday" + ";";
                                break;
                            case "6":
                                strWeedDays += "Saturday" + ";";
                                break;
                            case "0":
                                strWeedDays += "Sunday" + ";";
                                break;

                        }

                    }
                }

                // The names are collapsed where possible: AllDay becomes "Day", exactly Monday to
                // Friday becomes "Weekday", and Saturday plus Sunday alone becomes "Weekend". Any
                // other mix is returned as the ';'-separated list, so "x.1;x.2;x.3;x.4;x.5" gives
                // "Weekday".
                if (strWeedDays.Contains("AllDay"))
                {
                    strWeedDays = "Day";
                }
                else if (strWeedDays.Contains("Monday") && strWeedDays.Contains("Tuesday") && strWeedDays.Contains("Wednesday") && strWeedDays.Contains("Thursday") && strWeedDays.Contains("Friday")
                     && !strWeedDays.Contains("Saturday") && !strWeedDays.Contains("Sunday"))
                {
                    strWeedDays = "Weekday";
                }
                else if (!strWeedDays.Contains("Monday") && !strWeedDays.Contains("Tuesday") && !strWeedDays.Contains("Wednesday") && !strWeedDays.Contains("Thursday") && !strWeedDays.Contains("Friday")
                       && strWeedDays.Contains("Saturday") && strWeedDays.Contains("Sunday"))
                {
                    strWeedDays = "Weekend";
                }
            }
            catch (Exception Ex)
            {
                m_objLogFile.Error(CLASS_NAME + " ===> getWeekDays ",Ex);
            }
            // Removes the trailing ';' left by the numeric mapping, e.g. "Monday;Wednesday;" is
            // returned as "Monday;Wednesday".
            return strWeedDays.TrimEnd(';');
        }

        /// <summary>
        /// Get NumberOfMonth for setRecurrenceString
        /// </summary>
        /// <param name="pNumber"></param>
        /// <returns></returns>
        private string GetStringFromNumber(int pNumber)
        {
            // Numbers outside 1 to 7, including 0 and negatives, match no case and leave this
            // empty string as the result.
            string strMonthDay = "";

            try
            {
                // The switch works on the number's text: 1 to 4 give the ordinal words, while 5, 6
                // and 7 all collapse to "Last ".
                switch (pNumber.ToString())
                {
                    case "1":
                        strMonthDay = "First ";
                        break;
                    case "2":
                        strMonthDay = "Second ";
                        break;
                    case "3":
                        strMonthDay = "Third";
                        break;
                    case "4":
                        strMonthDay = "Fourth ";
                        break;
                    case "5":
                    case "6":
                    case "7":
                        strMonthDay = "Last ";
                        break;
                }
            }
            catch (Exception Ex)
            {
                m_objLogFile.Error(CLASS_NAME + " ===> GetStringFromNumber ", Ex);
            }
            return strMonthDay;
        }

        /// <summary>
        /// set weekdays for Recurrence
        /// </summary>
        /// <param name="p_weekDays"></param>
        private void MapWeekDays(ref string p_weekDays)
        {
            string[] weekDays = null;
            string strweekDays = string.Empty;
            try
            {
                // The trimmed text reaches the caller's variable at once, so if a later step
                // throws, the caller keeps this trimmed but unmapped list. A null input throws
                // here, and the caller's variable stays null.
                p_weekDays = p_weekDays.Trim();
                //For 0=Sunday,1=Monday....6=Saturday
                weekDays = p_weekDays.Split(';');
                // Each ';'-separated token may be a digit from 0 to 6 or a day name in any letter
                // case; both yield the capitalised English name, and any other token adds nothing.
                foreach (string day in weekDays)
                {
                    if (day.Equals("0"))
                        strweekDays += "Sunday";
                    else if (day.Equals("1"))
                        strweekDays += "Monday";
                    else if (day.Equals("2"))
                        strweekDays += "Tuesday";
                    else if (day.Equals("3"))
                        strweekDays += "Wednesday";
                    else if (day.Equals("4"))
                        strweekDays += "Thursday";
                    else if (day.Equals("5"))
                        strweekDays += "Friday";
                    else if (day.Equals("6"))
                        strweekDays += "Saturday";
                    else
                    {
                        switch (day.ToLower())
                        {
                            case "monday":
                                strweekDays += "Monday";
                                break;
                            case "tuesday":
                                strweekDays += "Tuesday";
                                break;
                            case "wednesday":
                                strweekDays += "Wednesday";
                                break;
                            case "thursday":
                                strweekDays += "Thursday";
                                break;
                            case "friday":
                                strweekDays += "Friday";
                                break;
                            case "saturday":
                                strweekDays += "Saturday";
                                break;
                            case "sunday":
                                strweekDays += "Sunday";
                                break;
                        }
                    }

                    // A comma follows every token, even unmatched ones, so the names end up
                    // comma-separated with one trailing comma.
                    strweekDays += ",";
                }
                // Trim removes commas only at the two ends, e.g. "Monday,Wednesday,Friday,"
                // becomes "Monday,Wednesday,Friday".
                strweekDays = strweekDays.Trim(',');

                if (strweekDays.Contains(","))
                {
                    // strlast is the last comma plus everything after it, ",Friday" in the
                    // example, and it is replaced by " and Friday" to give "Monday,Wednesday and
                    // Friday"; a single day has no comma and is left alone.
                    string strlast = strweekDays.Substring(strweekDays.LastIndexOf(','), (strweekDays.Length - strweekDays.LastIndexOf(',')));
                    strweekDays = strweekDays.Replace(strlast, " and " + strlast.Replace(",", ""));
                }

                // Only at this point does the fully mapped text reach the caller through the ref
                // parameter.
                p_weekDays = strweekDays;
            }
            catch (Exception Ex)
            {
                m_objLogFile.Error(CLASS_NAME + " ===> MapWeekDays  ",Ex);
            }
        }
    }
}
