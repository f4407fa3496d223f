/*
 * Holds a name paired with a mapped name and raises a change notification only when either string
 * actually changes, so bound views refresh without redundant updates.
 */
using ZalvaNex.Controls.Primitives;

namespace ZalvaNex.CP.App
{
    public class PlanNameMap : NotifyPropertyChangedObject
    {
        private string _name = "";

        public string Name
        {
            get { return _name; }
            set
            {
                // Equal assignments return early, so no notification is raised for them.
                if (_name == value) return;
                _name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        private string _mapName = "";

        public string MapName
        {
            get { return _mapName; }
            set
            {
                if (_mapName == value) return;
                _mapName = value;
                this.OnPropertyChanged(nameof(this.MapName));
            }
        }

        public PlanNameMap()
        {
        }

        /// <summary>
        /// Goes through the setters, so a notification is raised for each argument that differs
        /// from the empty default.
        /// </summary>
        public PlanNameMap(string name, string mapName)
        {
            this.Name = name;
            this.MapName = mapName;
        }

        public override string ToString()
        {
            // Joins the two values with a comma, so a name A mapped to B gives A,B.
            return $"{this.Name},{this.MapName}";
        }
    }
}
