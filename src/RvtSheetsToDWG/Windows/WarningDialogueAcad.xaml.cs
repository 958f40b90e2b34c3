/*
 * Shows a warning with four choices and reports the pick through the static WarningResultNumber
 * and the window's DialogResult. Restart, Continue and Model each store their code and then set
 * DialogResult true, which ends ShowDialog; Cancel sets it false. A caller reads DialogResult
 * first, then the number.
 */
using System.Windows;
using System.Windows.Markup;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;
using QuateVik;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using QuateVik.Lib;
using MaterialDesignThemes.Wpf;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvoRo.Properties;
using RvtSheetsToDWG.Language;


namespace RvtSheetsToDWG.Windows
{
    /// <summary>
    /// Interaction logic for WarningDialogueAcad.xaml
    /// </summary>
    public partial class WarningDialogueAcad : INotifyPropertyChanged
    {
        /// <summary>
        /// 1 means Restart, 2 Continue, 3 Model. The field is static, so its value outlives the
        /// window.
        /// </summary>
        public static int WarningResultNumber;
        private readonly MNConstraint mlaConstraint = new MNConstraint();
        public WarningDialogueAcad()
        {
            InitializeComponent();
            // Sets the Material Design shadow depth of this window to zero.
            ShadowAssist.SetShadowDepth(this, ShadowDepth.Depth0);
            Icon = mlaConstraint.IconWindow;
            
        }

       
        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 1;
            // The code is stored before DialogResult is set, because setting DialogResult closes
            // the window. Setting it throws if the window was not opened with ShowDialog.
            DialogResult = true;
        }

        private void btnModel_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 3;
            DialogResult = true;
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 2;
            DialogResult = true;
        }

        /// <summary>
        /// The event is raised only through OnPropertyChanged, and no member shown calls it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves WarningResultNumber unchanged, so a caller has to check DialogResult
            // before reading it.
            DialogResult = false;
        }
    }
}
