/*
 * Code-behind for a WPF window that receives a list of AutoCAD object ids from its caller and
 * keeps it in a field. Click handlers for its move, rename, copy, change and cancel buttons are
 * defined here and attached by name through the XAML.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using MahApps.Metro.Controls;
using Microsoft.VisualBasic.Devices;
using EntityId = Autodesk.AutoCAD.DatabaseServices.ObjectId;

namespace LanvoRo.UserInterface
{
    /// <summary>
    /// Interaction logic for LeaderStyleForm.xaml
    /// </summary>
    public partial class LeaderStyleForm : Window
    {
        // Define the shared variable
        List<EntityId> elements;


        /// <summary>
        /// Takes the list that the caller passes in for this window to keep.
        /// </summary>
        public LeaderStyleForm(List<EntityId> sharedElements)
        {
            // Builds the XAML controls and attaches their Click handlers before the field is set.
            InitializeComponent();
            // Only the reference is stored, so any change the caller makes to the list is seen
            // here, and the reverse.
            elements = sharedElements;
        }

        private void MoveCmd_Click(object sender, RoutedEventArgs e)
        {

        }


        private void RenameCmd_Click(object sender, RoutedEventArgs e)
        {

        }


        private void CopyCmd_Click(object sender, RoutedEventArgs e)
        {

        }



        private void ChangeCmd_Click(object sender, RoutedEventArgs e)
        {

        }


        private void CancelCmd_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
