/*
 * Builds the page and a control template that wraps a templated control's content in a rounded,
 * clipped frame. The frame takes its background, border colour and corner radius from the
 * templated parent, and the inner presenter shows the parent's content.
 */
using Xamarin.Forms;
using ObneLin.ViewModels;
using ObneLin.Views.Offerte;
using ObneLin.Helpers;
using ObneLin.Models;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Plugin.Badge.Abstractions;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {



        public MainPage ()
		{
			InitializeComponent ();
        }

        private static ControlTemplate CreateBorderedContentTemplate()
        {
            // The lambda is a factory, so each control using the template gets its own frame and
            // presenter.
            return new ControlTemplate(() =>
            {
                var content = new ContentPresenter
                {
                    StyleId = "PART_Content",
                    BackgroundColor = Color.Transparent
                };
                // Forwarding AutomationId lets UI tests reach the content by the parent's
                // identifier.
                content.SetBinding(Element.AutomationIdProperty, new Binding("AutomationId", source: RelativeBindingSource.TemplatedParent));
                content.SetBinding(ContentPresenter.ContentProperty, new Binding("Content", source: RelativeBindingSource.TemplatedParent));

                // Zero padding lets the content fill the frame, and clipping trims it to the
                // rounded corners.
                var border = new Frame
                {
                    StyleId = "PART_Border",
                    Padding = new Thickness(0),
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                border.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", source: RelativeBindingSource.TemplatedParent));
                border.SetBinding(Frame.BorderColorProperty, new Binding("BorderColor", source: RelativeBindingSource.TemplatedParent));
                border.SetBinding(Frame.CornerRadiusProperty, new Binding("CornerRadius", source: RelativeBindingSource.TemplatedParent));

                // A name scope on the root registers both parts, so they can be looked up by name
                // within this template tree.
                var scope = new NameScope();
                NameScope.SetNameScope(border, scope);
                ((INameScope)scope).RegisterName("PART_Border", border);
                ((INameScope)scope).RegisterName("PART_Content", content);

                border.Content = content;
                return border;
            });
        }

    }
}
