namespace ObneLin.Views
{
    using ObneLin.ViewModels;
    using Xamarin.Forms;

    /// <summary>
    /// Class Bacheca.
    /// Implements the <see cref="Xamarin.Forms.ContentPage" />
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    public partial class Bacheca : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Bacheca"/> class.
        /// </summary>
        public Bacheca()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override bool OnBackButtonPressed()
        {
            (this.BindingContext as BachecaViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not pop the page;
            // the view model's GoBack navigates instead.
            return true;
        }
    }
}
