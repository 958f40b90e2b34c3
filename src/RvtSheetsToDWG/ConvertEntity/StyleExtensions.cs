/*
 * Rows for the grids of the convert windows. The base class handles the tick and raises its change
 * only when the value really changes; each subclass copies the name and the display values out of
 * a layer, dimension style, text style or hatch.
 */
using System.Windows.Media;
using Autodesk.AutoCAD.DatabaseServices;

namespace RvtSheetsToDWG.ConvertEntity
{
    /// <summary>
    /// A row of a convert window's grid: its name and whether it is ticked. The rows are read after
    /// the transaction that opened their records has ended, so each constructor takes its values
    /// at once.
    /// </summary>
    public abstract class StyleExtension : AboutMe.Lib.ViewModelBase
    {
        private bool _isSelected;

        public string FullName { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The guard stops a notification when the grid writes back the value it already
                // shows.
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }

    public class DimExtension : StyleExtension
    {
        public DimStyleTableRecord DimStyle { get; set; }

        /// <summary>
        /// The id is what a later transaction uses to open the style again.
        /// </summary>
        public ObjectId DimStyleId { get; set; }

        public DimExtension(DimStyleTableRecord dimStyle)
        {
            DimStyle = dimStyle;
            DimStyleId = dimStyle.Id;
            FullName = dimStyle.Name;
        }
    }

    public class LayerExtension : StyleExtension
    {
        public LayerTableRecord Layer { get; set; }

        public ObjectId LayerId { get; set; }

        public Brush ColorBrush { get; set; }

        public bool IsFrozen { get; set; }

        public bool IsHidden { get; set; }

        public bool IsLocked { get; set; }

        public LineWeight LineWeight { get; set; }

        public LayerExtension(LayerTableRecord layer)
        {
            Layer = layer;
            LayerId = layer.Id;
            FullName = layer.Name;
            // ColorValue gives the colour as RGB, so an index colour becomes its RGB value, for
            // example colour 1 gives 255,0,0. FromRgb makes the brush fully opaque.
            var color = layer.Color.ColorValue;
            ColorBrush = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
            IsFrozen = layer.IsFrozen;
            IsHidden = layer.IsHidden;
            IsLocked = layer.IsLocked;
            LineWeight = layer.LineWeight;
        }
    }

    public class TextExtension : StyleExtension
    {
        public TextStyleTableRecord TextStyle { get; set; }

        public ObjectId TextStyleId { get; set; }

        public TextExtension(TextStyleTableRecord textStyle)
        {
            TextStyle = textStyle;
            TextStyleId = textStyle.Id;
            FullName = textStyle.Name;
        }
    }

    /// <summary>
    /// A hatch row has no id of its own and is named by its pattern, so two hatches with the same
    /// pattern give two rows with the same FullName.
    /// </summary>
    public class HatchExtension : StyleExtension
    {
        public Hatch HatchObj { get; set; }

        public HatchExtension(Hatch hatch)
        {
            HatchObj = hatch;
            FullName = hatch.PatternName;
        }
    }
}
