/*
 * Builds a single-line, translated description of a recurrence: the time range, the chosen
 * weekdays, the active-from date and an optional end date. A null schedule or recurrence yields
 * the translated "Repeat" text instead.
 */
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ViewModels.Handlers;

namespace Helpers
{
    public class RecurrenceHelper
    {
        public static string GetRecurrenceText(EmployeeStateSchedule stateSchedule)
        {
            if (stateSchedule!=null) {
                return GetRecurrenceText(stateSchedule.Recurrence);
            } else return StaticTranslations.Instance.Translate("Repeat");
        }

        public static string GetRecurrenceText(Recurrence recurrence)
        {
            if (recurrence == null)
            {
                return StaticTranslations.Instance.Translate("Repeat");
            }

            var localTranslate = StaticTranslations.Instance;

            StringBuilder result = new StringBuilder();
            // The output looks like "08:00 : 16:00 every Monday, Friday - from dd/MM-yyyy", using
            // translated words.
            result.Append(recurrence.LocalStartTime.ToString("hh\\:mm")).Append(" : ");
            result.Append(recurrence.LocalEndTime.ToString("hh\\:mm"));
            result.Append(" ").Append(localTranslate.Translate("every").ToLower()).Append(" ");
            if (recurrence.Monday) result.Append(localTranslate.Translate("Monday")).Append(", ");
            if (recurrence.Tuesday) result.Append(localTranslate.Translate("Tuesday")).Append(", ");
            if (recurrence.Wednesday) result.Append(localTranslate.Translate("Wednesday")).Append(", ");
            if (recurrence.Thursday) result.Append(localTranslate.Translate("Thursday")).Append(", ");
            if (recurrence.Friday) result.Append(localTranslate.Translate("Friday")).Append(", ");
            if (recurrence.Saturday) result.Append(localTranslate.Translate("Saturday")).Append(", ");
            if (recurrence.Sunday) result.Append(localTranslate.Translate("Sunday")).Append(", ");

            // Remove the last weekday's comma and space from result
            if (result.ToString().EndsWith(", ")) result.Remove(result.Length - 2, 2);

            // The escaped slash keeps a literal '/' whatever the culture's date separator is.
            result.Append(" - ").Append(localTranslate.Translate("from").ToLower()).Append(" ").Append(recurrence.LocalActiveFromDate.ToString("dd\\/MM-yyyy"));

            // The end date and its "to" word are added only when an end date exists.
            if (recurrence.LocalActiveToDate.HasValue)
            {
                result.Append(" ").Append(localTranslate.Translate("to").ToLower()).Append(" ").Append(recurrence.LocalActiveToDate.GetValueOrDefault().ToString("dd\\/MM-yyyy"));
            }

            return result.ToString();
        }
    }
}
