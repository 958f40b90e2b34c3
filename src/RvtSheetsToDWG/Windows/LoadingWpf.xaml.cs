/*
 * Code-behind for a loading window that shows a PNG from the resources folder reported by an
 * MNConstraint instance, and raises PropertyChanged with the calling member's name for bindings.
 */
using System.Windows.Media.Imaging;
using QuateVik;
using MNConstraint = LanvoRo.Resources.MNConstraint;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using LanvoRo.Properties;


namespace RvtSheetsToDWG.Windows
{
    /// <summary>
    /// Interaction logic for LoadingWpf.xaml
    /// </summary>
    public partial class LoadingWpf : INotifyPropertyChanged
    {
        private readonly MNConstraint mlaConstraint = new MNConstraint();
        public LoadingWpf()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates LoadingImage; the combined path
            // goes into a System.Uri, so the folder must yield an absolute path or the constructor
            // throws.
            LoadingImage.Source = new BitmapImage(new System.Uri(Path.Combine(mlaConstraint.ResourcesFolder, "SettingIcon120x120.png")));

        }
        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
