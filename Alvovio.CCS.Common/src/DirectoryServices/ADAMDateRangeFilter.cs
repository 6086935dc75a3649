/*
 * Builds an LDAP filter string that matches entries whose start and end date attributes both fall
 * inside a given range, writing the dates in the form yyyyMMddHHmmss.0Z.
 */
using System;
using System.Globalization;
using System.Text;

namespace Alvovio.CCS.Common.DirectoryServices {
    public class ADAMDateRangeFilter {
        public static string Create(string fromDateAttributeName, DateTime fromDate, string toDateAttributeName, DateTime toDate) {
            StringBuilder filter = new StringBuilder();
            // Earlier from dates are raised to this minimum. DateTime.Compare looks only at ticks,
            // not at Kind.
            DateTime min = new DateTime(1950, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            if (DateTime.Compare(min, fromDate) > 0)
                fromDate = min;

            // The filter is written in UTC: a Local date is converted, a Utc or Unspecified one is
            // written as it is. Example: "20240131235959.0Z".
            if (fromDate.Kind == DateTimeKind.Local)
                fromDate = fromDate.ToUniversalTime();
            if (toDate.Kind == DateTimeKind.Local)
                toDate = toDate.ToUniversalTime();
            string fromDateString = fromDate.ToString("yyyyMMddHHmmss.0Z", CultureInfo.CreateSpecificCulture("en-US"));
            string toDateString = toDate.ToString("yyyyMMddHHmmss.0Z", CultureInfo.CreateSpecificCulture("en-US"));
            // With attributes start and end this gives
            // (&(&(start>=F)(start<=T))(&(end<=T)(end>=F))), where F and T are the formatted
            // dates.
            filter.AppendFormat("(&(&({0}>={1})({0}<={3}))(&({2}<={3})({2}>={1})))", fromDateAttributeName,
                                fromDateString, toDateAttributeName, toDateString);
            return filter.ToString();
        }
    }
}
