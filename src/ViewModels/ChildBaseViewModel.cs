using Prism.Mvvm;

namespace ObneLin.ViewModels
{
    /// <summary>
    /// The base of the view models of pages shown inside the booking flow and the gallery.
    /// </summary>
    public class ChildBaseViewModel : BindableBase
    {
    }
}
