/*
 * Code-behind for a WPF window that receives a list of AutoCAD object ids from its caller and
 * keeps it in a field. Its Click handlers are attached by name through the XAML.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using MahApps.Metro.Controls;
using Microsoft.VisualBasic.Devices;
using EntityId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace LanvoRo.UserInterface
{
    /// <summary>
    /// Interaction logic for DimStyleForm.xaml
    /// </summary>
    public partial class DimStyleForm : Window
    {
        List<EntityId> elements;

        public DimStyleForm(List<EntityId> sharedElements)
        {
            // Builds the controls declared in the XAML and attaches their handlers, so it must run
            // before they are used.
            InitializeComponent();
            // The list reference itself is stored, not a copy, so the window and the caller share
            // one list.
            elements = sharedElements;
        }


        private void ChangeCmd_Click(object sender, RoutedEventArgs e)
        {

        }


        private void CancelCmd_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
