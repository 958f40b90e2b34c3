/*
 * Base class raising PropertyChanged; CallerMemberName fills in the property name when a setter
 * calls OnPropertyChanged without arguments.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AboutMe.Lib
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
