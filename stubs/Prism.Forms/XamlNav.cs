// Stand-in for a page property the app sets under Prism.Navigation (NavigationPersist); Prism itself has no such
// property. It holds the value and nothing reads it.
using Xamarin.Forms;

namespace Prism.Navigation
{
    public static class XamlNav
    {
        public static readonly BindableProperty NavigationPersistProperty =
            BindableProperty.CreateAttached("NavigationPersist", typeof(object), typeof(XamlNav), null);
    }
}
