/*
 * Shows a loading window whose image is read from SettingIcon120x120.png inside the resources
 * folder reported by an MNConstraint instance, and exposes a PropertyChanged event for data
 * binding.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using LanvoRo.Properties;
using LanvoRo.Resources;

namespace LanvoRo.Windows;

/// <summary>
///     Interaction logic for LoadingWpf.xaml
/// </summary>
public partial class LoadingWpf : Window, INotifyPropertyChanged
{
    private readonly MNConstraint mlaConstraint = new();

    public LoadingWpf()
    {
        InitializeComponent();
        // The image path is built from the resources folder at run time, so the window only finds
        // the picture if that folder holds the file.
        LoadingImage.Source = new BitmapImage(
            new Uri(Path.Combine(mlaConstraint.ResourcesFolder, "SettingIcon120x120.png")));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Omitting the argument fills in the calling member's name.
    /// </summary>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
