using System;
using System.Collections.Generic;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;

namespace LanvoRo.Auth
{
    /// <summary>
    /// Sends the usage rows to the sheet, through the same service as the other sheet calls.
    /// </summary>
    public class SpreadSheetConnector : GetWebContent
    {
        /// <summary>
        /// Appends one row: the date, then the values in the order given. A failed call throws to
        /// the caller.
        /// </summary>
        public static void GetDataSheet(string userName, string userId, string acadVersion, string appAndVersion,
            string reportError)
        {
            Init();
            var valueRange = new ValueRange
            {
                Values = new List<IList<object>>
                {
                    new List<object> { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), userName, userId, acadVersion, appAndVersion, reportError }
                }
            };

            var appendRequest = service.Spreadsheets.Values.Append(valueRange, SpreadsheetId, sheet + "!A:Z");
            appendRequest.ValueInputOption =
                SpreadsheetsResource.ValuesResource.AppendRequest.ValueInputOptionEnum.USERENTERED;
            appendRequest.Execute();
        }
    }
}
