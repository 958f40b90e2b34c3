/*
 * Reads the user's language choice from a JSON settings file and applies it to a WPF resource
 * dictionary. GetLanguageSet loads the file and returns its LanguageSet value, and SetLanguageCmd
 * turns a missing or empty result into string.Empty. SetLanguageDictionary maps that code to a
 * XAML file in this assembly's Language folder and merges it into the dictionary it is given. The
 * file is read again on every lookup; nothing is cached.
 */
using LanvoRo.Resources;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace LanvoRo.Language
{
    public class SetLanguage
    {
        public string License1;

        public string License2;

        public string License3;

        public string License4;

        public string License5;

        public string License6;

        public string User1;

        public string User2;

        public string User3;

        public string User4;
        /// <summary>
        /// GetCallingAssembly resolves from the method that calls this one, which is
        /// SetLanguageDictionary, so the name returned is this assembly's.
        /// </summary>
        private static string AssemblyName()
        {
            return Assembly.GetCallingAssembly().GetName().Name;
        }
        protected static string SetLanguageCmd()
        {
            var lang = GetLanguageSet();
            if (string.IsNullOrEmpty(lang))
            {
                return string.Empty;
            }
            return lang;
        }
        public void SetLanguageDictionary(ResourceDictionary rd)
        {
            var lang = SetLanguageCmd();
            var resDict = new ResourceDictionary();
            // For code "fr" the switch below appends "fr_IF.xaml", giving a pack URI that ends in
            // ";component/Language/fr_IF.xaml".
            var shareAssembly = "pack://application:,,,/" + SetLanguage.AssemblyName() + ";component/Language/";
            switch (lang)
            {                
                case "sp": // spanish
                    resDict.Source = new Uri(shareAssembly + "sp_IF.xaml", UriKind.Absolute);
                    break;
                case "fr": // French
                    resDict.Source = new Uri(shareAssembly + "fr_IF.xaml", UriKind.Absolute);
                    break;
                case "cns": // chinese simplified                    
                    resDict.Source = new Uri(shareAssembly + "cns_IF.xaml", UriKind.Absolute);
                    break;
                case "cnt": // chinese traditional
                    resDict.Source = new Uri(shareAssembly + "cnt_IF.xaml", UriKind.Absolute);
                    break;
                case "vi": // vietnamese
                    resDict.Source = new Uri(shareAssembly + "vi_IF.xaml", UriKind.Absolute);
                    break;
                case "gm": // german
                    resDict.Source = new Uri(shareAssembly + "gm_IF.xaml", UriKind.Absolute);
                    break;
                case "jp": // japanese
                    resDict.Source = new Uri(shareAssembly + "jp_IF.xaml", UriKind.Absolute);
                    break;
                default: // english
                    resDict.Source = new Uri(shareAssembly + "en_IF.xaml", UriKind.Absolute);
                    break;
            }

            // The new dictionary is appended, not swapped in: calling this twice on the same rd
            // keeps both, and WPF resolves keys from the last merged dictionary first.
            rd.MergedDictionaries.Add(resDict);
        }
        /// <summary>
        /// Mirrors the JSON shape. Json.NET ignores any other properties, and a missing LanguageSet
        /// leaves the field null.
        /// </summary>
        private class LanguageSettings
        {
            public string LanguageSet;

        }
        private static string GetLanguageSet()
        {
            // A missing settings file is not an error; it leads to the English default.
            if (!File.Exists(LanguageFolderClass.LanguageJson))
            {
                return string.Empty;
            }

            string json = File.ReadAllText(LanguageFolderClass.LanguageJson);
            // Malformed JSON throws from here up to the caller. A file holding only null
            // deserializes to null, which the ?. below turns into a null result.
            LanguageSettings settings = JsonConvert.DeserializeObject<LanguageSettings>(json);
            return settings?.LanguageSet;
        }
    }
}
