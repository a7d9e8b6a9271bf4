using ObneLin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    public partial class Carrello
    {
        /// <summary>
        /// One cart row (RigaCarrelloTemplate) that a swipe to the left deletes through
        /// DeleteRowCommand, which asks to confirm.
        /// </summary>
        private object CreaRigaCarrello()
        {
            var cancella = new SwipeItem { BackgroundColor = Color.Red };
            cancella.SetBinding(MenuItem.TextProperty, new TranslateExtension { Text = "CancellaRiga" }.ProvideValue(null));
            cancella.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.DeleteRowCommand", source: this));
            cancella.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            return new SwipeView
            {
                RightItems = new SwipeItems { cancella },
                Content = (View)new RigaCarrelloTemplate().LoadDataTemplate()
            };
        }
    }
}
