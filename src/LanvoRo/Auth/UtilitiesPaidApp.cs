namespace LanvoRo.Auth
{
    public static class UtilitiesPaidApp
    {
        /// <summary>
        /// Ends the app session: reports the run, with the errors the merge collected.
        /// </summary>
        public static void FinishApp()
        {
            CheckVersionCmd.CheckVersion();
        }
    }
}
