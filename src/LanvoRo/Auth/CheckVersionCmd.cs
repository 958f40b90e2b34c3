/*
 * Reports usage to a spreadsheet and holds two checks gated on the shared run counter
 * CountQuatevik, which GetCountQuatevik in GetWebContent loads from a JSON file and increments.
 * CheckVersion forwards to SendData and discards any exception, so a failed report is not passed
 * on to the caller.
 */
using Autodesk.Windows;
using Google.Apis.Sheets.v4;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;

namespace LanvoRo.Auth
{
    public class CheckVersionCmd : GetWebContent
    {
        public static void CheckVersion()
        {
            try
            {
                SendData();
            }
            catch (Exception)
            {
                // ignored
            }
        }  

        private static void RateUs()
        {
            // True on run counts 9, 12, 15 and each later multiple of 3, unless DoNotShowAgain is
            // set.
            if (!DoNotShowAgain && CountQuatevik >= 9 && (CountQuatevik % 3)==0)
            {
                WriteJson();
            }
        }

        private static void CheckNewVersion()
        {
            if (CountQuatevik >= 6 && CountQuatevik % 2 == 0)
            {
                var onlyNumber = new string(AssemVersion.Where(char.IsNumber).ToArray());
                var currentVersion = int.Parse(onlyNumber);

                // Init must come first because ReadSheet uses the service it creates. Indexes 2
                // and 5 read columns C and F of the row whose column B equals AppId.
                Init();
                string appVersion = ReadSheet(2);                  //version    
                string appIUpdate = ReadSheet(5);                  //information update    
                var number = new string(appVersion!.Where(char.IsNumber).ToArray());
                var newVersion = int.Parse(number);
                if (newVersion > currentVersion)
                {
                    var message = $"The App: {_getAppName()} has a new version.\n" +
                                $"Current Version: {AssemVersion}\n\n" +
                                $"New Version: {appVersion}\n" +
                                $">>-UPDATE INFORMATION-<<\n" +
                                $"{appIUpdate}";
                }
            }
        }

    }
}
