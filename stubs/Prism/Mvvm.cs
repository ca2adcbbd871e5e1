// Stand-in for Prism.Mvvm (Prism is not served here): only what TouchRecorder calls.
using System.ComponentModel;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base class of view models that notify the view of property changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
#pragma warning disable CS0067 // nothing the program calls raises it
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore CS0067
    }
}
