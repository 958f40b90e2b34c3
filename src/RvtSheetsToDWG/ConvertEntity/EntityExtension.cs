/*
 * Wraps an AutoCAD Entity as a selectable list row, keeping the entity, its id, the id's string
 * form as a name and a short type name.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using RvtSheetsToDWG.Lib;

namespace RvtSheetsToDWG.ConvertEntity
{
    public class EntityExtension : AboutMe.Lib.ViewModelBase
    {
        private bool _isSelected;

        public Entity EntityObj { get; set; }

        public string FullName { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notifies only on a real change.
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string TypeName { get; set; }

        public ObjectId EntityId { get; set; }

        public EntityExtension(Entity entity)
        {
            EntityObj = entity;
            FullName = entity.Id.ToString();
            EntityId = entity.Id;
            // The runtime type's full name is split on dots, so
            // Autodesk.AutoCAD.DatabaseServices.Line gives Line.
            var strList = entity.GetType().FullName.Split('.');
            TypeName = strList.LastOrDefault();
        }
    }
}
