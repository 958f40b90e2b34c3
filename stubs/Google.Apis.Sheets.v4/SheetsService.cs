// Stand-in for Google.Apis.Sheets.v4, the client of the licence server's sheet: it always refuses (reads find no rows, writes throw) and never calls out.
using System.Collections.Generic;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer) : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource();
        }

        public override string Name => "sheets";
        public override string BaseUri => string.Empty;
        public override string BasePath => string.Empty;
        public override IList<string> Features => new string[0];

        public virtual SpreadsheetsResource Spreadsheets { get; }

        public static class Scope
        {
            public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
        }
    }

    public class SpreadsheetsResource
    {
        public virtual ValuesResource Values { get; } = new ValuesResource();

        public class ValuesResource
        {
            /// <summary>
            /// Get, Update and Append ignore every argument and never reach a server, unlike the
            /// real client, whose Execute sends the request to the Sheets API.
            /// </summary>
            public virtual GetRequest Get(string spreadsheetId, string range) => new GetRequest();
            public virtual UpdateRequest Update(ValueRange body, string spreadsheetId, string range) => new UpdateRequest();
            public virtual AppendRequest Append(ValueRange body, string spreadsheetId, string range) => new AppendRequest();

            /// <summary>Finds no rows: the returned range has no Values.</summary>
            public class GetRequest
            {
                public ValueRange Execute() => new ValueRange();
            }

            public class UpdateRequest
            {
                public enum ValueInputOptionEnum { USERENTERED }
                public virtual ValueInputOptionEnum? ValueInputOption { get; set; }
                /// <summary>
                /// Throws where the real request would write the values; ValueInputOption is stored
                /// but never read, and the same holds for AppendRequest.
                /// </summary>
                public UpdateValuesResponse Execute() => throw Refused.Write();
            }

            public class AppendRequest
            {
                public enum ValueInputOptionEnum { USERENTERED }
                public virtual ValueInputOptionEnum? ValueInputOption { get; set; }
                public AppendValuesResponse Execute() => throw Refused.Write();
            }
        }
    }

    internal static class Refused
    {
        internal static GoogleApiException Write() =>
            new GoogleApiException("sheets", "This Sheets client is a stand-in: it refuses every write to the licence server's sheet.");
    }
}
