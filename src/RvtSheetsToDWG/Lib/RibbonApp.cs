/*
 * Builds a ribbon tab in AutoCAD when the InitMergeSollevo2 command runs. Execute calls
 * CreateRibbon, which first removes any tab with the same Id and then adds a fresh one, so running
 * the command again replaces the tab instead of adding a second copy. The tab gets one panel with
 * three large buttons. Each button takes its icon from the resources folder and gets a
 * RelayCommand that calls Execute on a command object.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Commands = LanvoRo.Commands;

namespace RvtSheetsToDWG.Lib
{
    public class RibbonApp : Commands.ICadCommand
    {
        public const string RibbonTitle = "SellaTro";
        public const string RibbonId = "SellaTro";
        /// <summary>
        /// Static, so every RibbonApp instance reads its icon paths through this one object.
        /// </summary>
        private static readonly LanvoRo.Resources.MNConstraint sollevoConstraint = new();

        [CommandMethod("InitMergeSollevo2")]
        public override void Execute() => CreateRibbon();

        private void CreateRibbon()
        {
            var ribbon = ComponentManager.Ribbon;
            // When AutoCAD has no ribbon available there is nothing to attach to, so the command
            // does nothing.
            if (ribbon == null) return;
            var tab = ribbon.FindTab(RibbonId);
            if (tab != null) ribbon.Tabs.Remove(tab);

            var rtab = new RibbonTab { Title = RibbonTitle, Id = RibbonId };
            ribbon.Tabs.Add(rtab);
            // The tab goes into the ribbon before its panel is filled in.
            AddContentToTab(rtab);
        }

        private void AddContentToTab(RibbonTab rtab)
        {
            rtab.Panels.Add(AddToolboxPanel());
        }

        private static RibbonPanel AddToolboxPanel()
        {
            var panelSource = new RibbonPanelSource { Title = "Rv Toolbox" };
            // The panel only wraps its source, so buttons added to panelSource later in this
            // method still appear in the returned panel.
            var newPanel = new RibbonPanel { Source = panelSource };
            var dialogLauncher = new RibbonButton { Name = "Merge Sheets" };
            panelSource.DialogLauncher = dialogLauncher;

            var mergeSheet = new RibbonButton
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = "Merge Sheets",
                ShowText = true,
                Text = "Merge RvSheets",
                Description = "Merge Revit Sheets",
                LargeImage = new BitmapImage(new Uri(Path.Combine(sollevoConstraint.ResourcesFolder, "Export DWG 32x32.png"))),
                CommandHandler = new Commands.RelayCommand(new Commands.MergeRevitSheets().Execute)
            };
            panelSource.Items.Add(mergeSheet);

            var settingBtn = new RibbonButton
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = "Settings",
                ShowText = true,
                Text = "Settings",
                Description = "Merge Revit Sheets Settings",
                LargeImage = new BitmapImage(new Uri(Path.Combine(sollevoConstraint.ResourcesFolder, "SettingIcon.png"))),
                CommandHandler = new Commands.RelayCommand(new Commands.GeneralSettings().Execute)
            };
            panelSource.Items.Add(settingBtn);

            var aboutme = new RibbonButton
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = "About",
                ShowText = true,
                Text = "About Me",
                Description = "For Your Information",
                LargeImage = new BitmapImage(new Uri(Path.Combine(sollevoConstraint.ResourcesFolder, "AboutMe32x32.png"))),
                CommandHandler = new Commands.RelayCommand(new Commands.AboutMeCmd().Execute)
            };
            panelSource.Items.Add(aboutme);

            return newPanel;
        }
    }
}
