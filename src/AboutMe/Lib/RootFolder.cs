/*
 * Resolves and creates the Documents\QuateVikRevit\About folder tree when the type is first used;
 * static initializers run in declaration order, so each folder exists before the next one is
 * created inside it.
 */
using System.IO;
using System.Reflection;

namespace AboutMe.Lib
{
    public class RootFolder
    {
        protected static readonly string DocumentFolder =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        protected static readonly DirectoryInfo QuateVikFolder =
            Directory.CreateDirectory(Path.Combine(DocumentFolder, "QuateVikRevit"));

        public static DirectoryInfo AboutDirectoryInfo =
            Directory.CreateDirectory(Path.Combine(QuateVikFolder.FullName, "About"));

        protected static string AppName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;
    }
}
