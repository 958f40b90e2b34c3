using QuateVik;
using RvtSheetsToDWG.Language;


namespace RvtSheetsToDWG
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow 
    {
        public ProgressWindow()
        {
            // Only loads the XAML; TbProgress and ProgressBar hold no values until something sets
            // them.
            InitializeComponent();
        }
    }
}
