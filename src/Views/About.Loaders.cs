namespace ObneLin.Views
{
    public partial class About
    {
        // The two item templates of InitializeComponent: each loader knows its page and the
        // elements above the list, whose resources FindResource reads first.
        private sealed partial class PersonaTemplateLoader
        {
            internal object[] parentValues;
            internal About root;
        }

        private sealed partial class CreditsTemplateLoader
        {
            internal object[] parentValues;
            internal About root;
        }
    }
}
