using System.Reflection;
using System.Windows;

namespace AboutMe.Lib
{
    /// <summary>
    /// The add-in's name and version and the apps it holds; its button opens the licence key
    /// window.
    /// </summary>
    public partial class AboutWPFWindow : Window
    {
        private readonly AboutVm _vm;

        public AboutWPFWindow(AboutVm vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
            AppName.Text = Assembly.GetExecutingAssembly().GetName().Name;
            AppVersion.Text = "Version " + LanvoRo.Auth.InitializeUtils.AssemVersion;
        }

        private void LicenseKey_Click(object sender, RoutedEventArgs e)
        {
            new LanvoRo.About.GetNewLicense(_vm).Show();
        }
    }
}
