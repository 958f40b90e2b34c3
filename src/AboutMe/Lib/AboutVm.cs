/*
 * A view model holding the default app id and a map from paid app ids to display names; the
 * constructor copies the names into AppList for binding.
 */
using System.Collections.Generic;

namespace AboutMe.Lib
{
    public class AboutVm : ViewModelBase
    {
        /// <summary>
        /// GetNewLicense reads this id for folder paths, sheet names and price lookup.
        /// </summary>
        public string AppId = "9010930161772639103";

        public Dictionary<string, string> PaidDict = new Dictionary<string, string>();

        public List<string> AppList { get; set; } = new List<string>();

        public AboutVm()
        {
            PaidDict.Add("9010930161772639103", "[ACAD] Merge Drawings Rv");

            foreach (var pair in PaidDict) AppList.Add(pair.Value);
        }

        private static readonly string _none = "<None>";

        public string ActiveKey { get; set; }
    }
}
