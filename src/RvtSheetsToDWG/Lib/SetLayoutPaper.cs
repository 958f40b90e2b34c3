/*
 * Chooses paper for a layout's plot settings from a plot device's media list by comparing areas.
 * SetClosestMediaNameCmd prompts in the editor for a device and a page size, opens the current
 * layout for write in a transaction, and hands the values to setClosestMediaName. That method
 * accepts only media the page fits on, upright or turned 90 degrees, and reports its choice. The
 * first SetPaperSize finds a device by partial name, takes the media whose area is closest and
 * chooses rotation from orientation; the second applies a given device and media directly. Both
 * search loops make each candidate current on the layout, then set the chosen one at the end.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Specialized;

namespace RvtSheetsToDWG.Lib
{
    public class SetLayoutPaper
    {
        //SET LAYOUT
        public void SetClosestMediaNameCmd()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PlotSettingsValidator psv = PlotSettingsValidator.Current;
            StringCollection devicesList = psv.GetPlotDeviceList();

            //Namely printers
            ed.WriteMessage("\n--- Plotting Devices ---");
            // Devices are listed with 1-based numbers. The integer prompt is therefore limited to
            // 1..Count, and the answer is reduced by one to index the list.
            for (int i = 0; i < devicesList.Count; i++)
                ed.WriteMessage("\n{0} - {1}", i + 1, devicesList[i]);

            //Enter prompt options
            PromptIntegerOptions pio = new PromptIntegerOptions("\nEnter device number: ")
            {
                LowerLimit = 1,
                UpperLimit = devicesList.Count
            };

            PromptIntegerResult pir = ed.GetInteger(pio);
            if (pir.Status != PromptStatus.OK)
                return;
            string device = devicesList[pir.Value - 1];

            // Height is asked before width, and the call below passes the two values back in
            // width, height order.
            PromptDoubleOptions heightOptions = new PromptDoubleOptions("\nEnter Media Height(mm): ");
            PromptDoubleResult heightResult = ed.GetDouble(heightOptions);
            if (heightResult.Status != PromptStatus.OK)
                return;

            PromptDoubleOptions widthOptions = new PromptDoubleOptions("\nEnter Media Width(mm): ");
            PromptDoubleResult widthResult = ed.GetDouble(widthOptions);
            if (widthResult.Status != PromptStatus.OK)
                return;

            // The layout is opened for write and the transaction is committed, so the plot
            // settings changed through the validator are kept. An early return above leaves the
            // drawing untouched.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayoutManager lm = LayoutManager.Current;
                Layout layout = tr.GetObject(lm.GetLayoutId(lm.CurrentLayout), OpenMode.ForWrite) as Layout;

                // Set the layout paper according to media settings; the width was asked second
                setClosestMediaName(psv, device, layout, widthResult.Value, heightResult.Value, PlotPaperUnit.Millimeters, true);

                tr.Commit();
            }
        }

        // In a command: Set paper size for a layout
        private void setClosestMediaName(PlotSettingsValidator psv, string device, Layout layout, double pageWidth, double pageHeight, PlotPaperUnit units, bool matchPrintableArea)
        {
            // Sets the plot to the drawing extents, scaled to fit the paper. The device is set
            // before RefreshLists so that the media list read next belongs to that device.
            psv.SetPlotType(layout, Autodesk.AutoCAD.DatabaseServices.PlotType.Extents);
            psv.SetPlotPaperUnits(layout, units);
            psv.SetUseStandardScale(layout, false);
            psv.SetStdScaleType(layout, StdScaleType.ScaleToFit);
            psv.SetPlotConfigurationName(layout, device, null);
            psv.RefreshLists(layout);

            // Get the closest matching media name.
            StringCollection mediaNames = psv.GetCanonicalMediaNameList(layout);

            double offset = 0;
            string closestMedia = string.Empty;
            PlotRotation rotation = PlotRotation.Degrees000;
            foreach (string mediaName in mediaNames)
            {
                // Each candidate is made current on the layout, because PlotPaperSize and
                // PlotPaperMargins are read from the layout rather than looked up from the name.
                psv.SetCanonicalMediaName(layout, mediaName);
                psv.SetPlotPaperUnits(layout, units);
                double printableAreaWidth = layout.PlotPaperSize.X;
                double printableAreaHeight = layout.PlotPaperSize.Y;
                if (matchPrintableArea)
                {
                    // Margins are subtracted on both sides of each axis, which leaves the
                    // printable area.
                    printableAreaWidth -= layout.PlotPaperMargins.MinPoint.X + layout.PlotPaperMargins.MaxPoint.X;
                    printableAreaHeight -= layout.PlotPaperMargins.MinPoint.Y + layout.PlotPaperMargins.MaxPoint.Y;
                }
                PlotRotation plotRotation = PlotRotation.Degrees000;
                // A media that is too small upright is kept only if the page fits with its sides
                // swapped, and it is then marked for 90-degree rotation; otherwise it is skipped.
                // Example: a 420 x 297 page on 297 x 420 media fits only when turned, so the
                // rotation is 90.
                if ((printableAreaWidth < pageWidth) || (printableAreaHeight < pageHeight))
                {
                    if ((printableAreaHeight >= pageWidth) && (printableAreaWidth >= pageHeight))
                    {
                        plotRotation = PlotRotation.Degrees090;
                    }
                    else
                    {
                        continue;
                    }
                }
                // Closeness is the absolute difference in area, in squared paper units. The first
                // fitting media is always taken, later ones only if strictly closer, and an exact
                // match (difference 0, as in the example above) ends the search.
                double difference = Math.Abs((printableAreaWidth * printableAreaHeight) - (pageWidth * pageHeight));
                if ((closestMedia == string.Empty) || (difference < offset))
                {
                    closestMedia = mediaName;
                    offset = difference;
                    rotation = plotRotation;
                    if (offset == 0)
                    {
                        break;
                    }
                }
            }
            psv.SetCanonicalMediaName(layout, closestMedia);
            psv.SetPlotRotation(layout, rotation);
            // The canonical name is converted to its display name only for the message below.
            String newmedianame = psv.GetLocaleMediaName(layout, closestMedia);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            ed.WriteMessage("\n - Closest Media: " + newmedianame);
            ed.WriteMessage("\n - Offset: " + offset.ToString());
            ed.WriteMessage("\n - Rotation: " + rotation.ToString());
        }
        public void SetPaperSize(PlotSettingsValidator psv, string printerName, Layout layout, double pageWidth, double pageHeight, bool matchPrintableArea = false)
        {
            // The first device whose name contains printerName is used, so a short or shared
            // fragment can match a different device. With no match the method returns and leaves
            // the layout unchanged.
            StringCollection devicesList = psv.GetPlotDeviceList();
            String device = null;
            foreach (var deviceName in devicesList)
                if (deviceName.Contains(printerName))
                {
                    device = deviceName; break;
                }
            if (String.IsNullOrEmpty(device)) return;

            psv.SetPlotConfigurationName(layout, device, null);
            // The media names below must come from the device just set.
            psv.RefreshLists(layout);

            // Get the closest matching media name.
            StringCollection mediaNames = psv.GetCanonicalMediaNameList(layout);

            double offset = 0;
            string closestMedia = string.Empty;
            double printableAreaWidth = 0;
            double printableAreaHeight = 0;
            PlotRotation rotation = PlotRotation.Degrees000;
            // Unlike setClosestMediaName, no media is rejected for being too small; every entry
            // competes on area alone. Plot type, units and scale are left as they were.
            foreach (string mediaName in mediaNames)
            {
                psv.SetCanonicalMediaName(layout, mediaName);
                printableAreaWidth = layout.PlotPaperSize.X;
                printableAreaHeight = layout.PlotPaperSize.Y;
                if (matchPrintableArea)
                {
                    printableAreaWidth -= layout.PlotPaperMargins.MinPoint.X + layout.PlotPaperMargins.MaxPoint.X;
                    printableAreaHeight -= layout.PlotPaperMargins.MinPoint.Y + layout.PlotPaperMargins.MaxPoint.Y;
                }
                // Example: a 297 x 420 page against 420 x 297 media gives a difference of 0.
                // Because the page is portrait and the media landscape, the rotation becomes 90
                // degrees.
                double difference = Math.Abs((printableAreaWidth * printableAreaHeight) - (pageWidth * pageHeight));
                if ((closestMedia == string.Empty) || (difference < offset))
                {
                    closestMedia = mediaName;
                    offset = difference;
                    // Rotates when a portrait page meets landscape paper, or when a landscape or
                    // square page meets portrait paper; otherwise the media is not turned.
                    if ((pageWidth < pageHeight) && (printableAreaWidth > printableAreaHeight)) { rotation = PlotRotation.Degrees090; }
                    else if ((pageWidth >= pageHeight) && (printableAreaWidth < printableAreaHeight)) { rotation = PlotRotation.Degrees090; }
                    else { rotation = PlotRotation.Degrees000; }
                    if (offset == 0)
                    {
                        break;
                    }
                }
            }
            psv.SetCanonicalMediaName(layout, closestMedia);
            psv.SetPlotRotation(layout, rotation);


        }

        /// <summary>
        /// Saved-printer variant: puts the named device and its canonical media on the layout.
        /// </summary>
        public void SetPaperSize(PlotSettingsValidator psv, string printerName, Layout layout, double pageWidth, double pageHeight, string mediaName)
        {
            // Here printerName must be the full device name and mediaName a canonical media name,
            // because both go to the validator unchanged.
            psv.SetPlotConfigurationName(layout, printerName, mediaName);
        }
    }

}
