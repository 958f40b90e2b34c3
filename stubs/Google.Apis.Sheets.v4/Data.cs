// Stand-in for Google.Apis.Sheets.v4 (.Data), the licence server's client, which always refuses: these are its plain data classes.
using System.Collections.Generic;

namespace Google.Apis.Sheets.v4.Data
{
    public class ValueRange
    {
        public virtual IList<IList<object>>? Values { get; set; }
    }

    public class UpdateValuesResponse { }

    public class AppendValuesResponse { }
}
