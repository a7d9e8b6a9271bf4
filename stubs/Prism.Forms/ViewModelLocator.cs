// Stand-in for Prism.Forms' ViewModelLocator: AutowireViewModel=true gives the view <Ns>.Views.X the view model
// <Ns>.ViewModels.XViewModel, made by the container with a navigation service of the view's own page.
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var app = PrismApplicationBase.Current;
            string viewName = bindable.GetType().FullName;
            if ((bool?)newValue != true || app == null || !viewName.Contains(".Views."))
                return;
            // Always appends "ViewModel"; Prism's default appends only "Model" when the view's
            // name ends in "View", so Views.MainView finds MainViewModel there.
            var viewModelType = bindable.GetType().Assembly.GetType(viewName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            if (viewModelType != null)
                bindable.BindingContext = app.ResolveViewModel(viewModelType, bindable as Page);
        }
    }
}
