/*
 * Builds an AutoCAD ribbon tab with three panels of large buttons, each of which runs a command
 * object's Execute through a RelayCommand. Execute is bound to the InitMergeMla2 command. It first
 * stores the running assembly's folder in a static field and then creates the tab. The panel
 * builders read that field for every button's help link, so they depend on Execute having run
 * first. Button icons are loaded from the resources folder of one shared MNConstraint instance.
 */
using System.IO;
using System;
using System.Windows;
using Autodesk.Windows;
using Autodesk.AutoCAD.Runtime;
using MahApps.Metro.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using LanvoRo.Resources;
using LanvoRo.Commands;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using System.Windows.Media.Imaging;
using System.Linq;


namespace LanvoRo.Lib
{
    /// <summary>
    /// Builds the "LanvoRo" ribbon tab. Running InitMergeMla2 again replaces the existing tab
    /// instead of adding a second one.
    /// </summary>
    public class RibbonApp : ICadCommand
    {
        /// <summary>
        /// This is the tab's caption. It matches the Id, but only the Id is used to find the tab.
        /// </summary>
        public const string RibbonTitle = "LanvoRo";
        /// <summary>
        /// The tab is looked up by this value before each build, so a tab from an earlier run is
        /// removed first.
        /// </summary>
        public const string RibbonId = "LanvoRo";
        /// <summary>
        /// Set on every Execute call and read when help URIs are built. It stays null until Execute
        /// has run.
        /// </summary>
        static string directoryName;

        /// <summary>
        /// Shared by all panel builders, which use it only for the folder that holds the icon
        /// files.
        /// </summary>
        private static readonly MNConstraint mlaConstraint = new();

        /// <summary>
        /// Registers Execute as the AutoCAD command InitMergeMla2, so typing that command rebuilds
        /// the whole tab.
        /// </summary>
        [CommandMethod("InitMergeMla2")]
        public override void Execute()
        {
            // This must come before CreateRibbon, since every button's help path is built from
            // this folder.
            directoryName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            CreateRibbon();
        }

        private void CreateRibbon()
        {
            RibbonControl? ribbon = ComponentManager.Ribbon;

            // If no ribbon is available, the command ends without creating anything.
            if (ribbon == null)
            {

                return;
            }

            // Remove tab if exists

            RibbonTab? rtab = ribbon.FindTab(RibbonId);

            // FindTab matches on Id, so this lookup finds the tab that the Id set below names.
            if (rtab != null)
            {

                // Removing before adding keeps a single tab with this Id no matter how often the
                // command runs.
                _ = ribbon.Tabs.Remove(rtab);
            }


            // Create Tab
            RibbonTab? ribbonTab = new()
            {
                Title = RibbonTitle,
                Id = RibbonId
            };

            // Add Tab to Ribbon's tabs
            _ = ribbon.Tabs.Add(ribbonTab);

            // Trigger method to load content of Tab from external method
            AddContentToTab(ribbonTab);
        }

        /// <summary>
        /// Panels are shown in the order they are added: Merge Drawings, then Utilities, then
        /// About.
        /// </summary>
        private void AddContentToTab(RibbonTab rtab)
        {
            // Add panels to tab

            _ = rtab.Panels.Add(AddMergePanel());

            _ = rtab.Panels.Add(AddUtilitiesPanel());

            _ = rtab.Panels.Add(AddAboutPanel());


        }


        /// <summary>
        /// Returns the Merge Drawings panel with its merge and settings buttons.
        /// </summary>
        private static RibbonPanel AddMergePanel()
        {
            RibbonPanelSource ribbonPanelSource = new()
            {
                Title = "Merge Drawings",
            };

#pragma warning disable IDE0028 // Simplify collection initialization
            // The panel displays whatever its source holds, so buttons are added to the source
            // rather than to the panel.
            RibbonPanel panel = new()
            {
                Source = ribbonPanelSource
            };
#pragma warning restore IDE0028

            // new Uri on the joined icon path needs ResourcesFolder to be absolute, because the
            // single-string Uri constructor throws UriFormatException on relative input. The
            // handler wraps Execute of a command object made here, so each rebuild creates fresh
            // command objects.
            RibbonButton mergeButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = $"MERGE",
                ShowText = true,
                Text = $"MERGE!",
                Description = $"Merge DWG drawings",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"Export DWG 32x32 M.png"))),
                CommandHandler = new RelayCommand(new MergeRevitSheets().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            // Buttons appear left to right in the order they are added to the source.
            _ = ribbonPanelSource.Items.Add(mergeButton);


            // RelativeOrAbsolute lets the help Uri accept the joined path in either form. Every
            // button points at the same help page under the assembly folder.
            RibbonButton settingsButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = $"Settings",
                ShowText = true,
                Text = $"Settings",
                Description = $"General Settings",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"SettingIcon.png"))),
                CommandHandler = new RelayCommand(new GeneralSettings().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            // Settings is placed after MERGE.
            _ = ribbonPanelSource.Items.Add(settingsButton);

            return panel;
        }

        /// <summary>
        /// Returns the Utilities panel. Its five large buttons follow the same pattern as the merge
        /// panel and appear in the order added below.
        /// </summary>
        private static RibbonPanel AddUtilitiesPanel()
        {
            RibbonPanelSource ribbonPanelSource = new()
            {
                Title = "Utilities",
            };

#pragma warning disable IDE0028 // Simplify collection initialization
            RibbonPanel panel = new()
            {
                Source = ribbonPanelSource,
            };
#pragma warning restore IDE0028

            // Its handler runs a ToolBoxCmd instance created when this panel is built.
            RibbonButton toolBoxButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = "ToolBox",
                ShowText = true,
                Text = $"ToolBox",
                Description = $"More tools for AutoCAD",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"MultiFa.png"))),
                CommandHandler = new RelayCommand(new ToolBoxCmd().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            _ = ribbonPanelSource.Items.Add(toolBoxButton);

            // The Name and Text include spaces. Only the icon path and handler differ from the
            // other buttons' setup.
            RibbonButton rasterToOleButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = $"Raster To OLE",
                ShowText = true,
                Text = $"Raster To OLE",
                Description = $"Convert images to OLE objects",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"ChangeColor.png"))),
                CommandHandler = new RelayCommand(new RasterToOleCmd().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            _ = ribbonPanelSource.Items.Add(rasterToOleButton);

            // Its handler runs a CreateSsmCmd instance.
            RibbonButton createSsmButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = $"Create SSM",
                ShowText = true,
                Text = $"Create SSM",
                Description = $"Create sheet set manager",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"CreateSSM32x32.png"))),
                CommandHandler = new RelayCommand(new CreateSsmCmd().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            _ = ribbonPanelSource.Items.Add(createSsmButton);

            // The icon file name contains spaces, which Path.Combine keeps as they are within the
            // file path.
            RibbonButton convertStyleButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = $"Convert Style",
                ShowText = true,
                Text = $"Convert Style",
                Description = $"Convert style of objects",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"Convert Style 32x32.png"))),
                CommandHandler = new RelayCommand(new ConvertFeatureCmd().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            _ = ribbonPanelSource.Items.Add(convertStyleButton);

            // Its handler runs a ConvertEntityCmd instance, while the previous button uses
            // ConvertFeatureCmd.
            RibbonButton quickConvertButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = $"Quick Convert",
                ShowText = true,
                Text = $"Quick Convert",
                Description = $"Quick Convert object styles",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"Quick Change Style 32x32.png"))),
                CommandHandler = new RelayCommand(new ConvertEntityCmd().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            _ = ribbonPanelSource.Items.Add(quickConvertButton);

            // The panel goes back to AddContentToTab, which adds it second.
            return panel;
        }

        /// <summary>
        /// Returns the About panel with its single button. It is added last, so it sits at the
        /// right end of the tab.
        /// </summary>
        private static RibbonPanel AddAboutPanel()
        {
            RibbonPanelSource ribbonPanelSource = new()
            {
                Title = "About",
            };

#pragma warning disable IDE0028 // Simplify collection initialization
            RibbonPanel panel = new()
            {
                Source = ribbonPanelSource,
            };
#pragma warning restore IDE0028

            // Its Name and Text differ, so the label shown is "About Me".
            RibbonButton aboutButton = new()
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                AllowInStatusBar = true,
                Size = RibbonItemSize.Large,
                Name = "About",
                ShowText = true,
                Text = $"About Me",
                Description = $"For Your Information",
                LargeImage = new BitmapImage(new Uri(Path.Combine(mlaConstraint.ResourcesFolder, $"AboutMe32x32.png"))),
                CommandHandler = new RelayCommand(new AboutMeCmd().Execute),
                HelpSource = new Uri(directoryName + "\\Help\\Help_EN.html", UriKind.RelativeOrAbsolute),
            };

            // This is the only item in the About panel.
            _ = ribbonPanelSource.Items.Add(aboutButton);

            return panel;
        }





    }

}
