/*
 * Builds a sign-up and login page entirely in code and wires each control by name to properties
 * and commands of the page's binding context; the names come from FirstPageViewModel through
 * nameof. Almost every field, consent row and the register and login buttons follow
 * IsVisibleRegistrazioneConCellulare, while the social and barber-list buttons have their own
 * flags or none. Four entries each carry a nested ShakeBehavior that hands the view model a
 * command to wiggle that entry. A RefreshView and an ActivityIndicator both track IsWaiting, so
 * one flag drives the pull-to-refresh spinner and the centred busy indicator.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ObneLin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObneLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstPage : ContentPage
    {
        public FirstPage()
        {
            // The page has no XAML: its whole layout is built in code.
            InitializeLayout();
        }

        /// <summary>
        /// Controls are created first and the finished tree is assigned to Content only at the end.
        /// The binding paths are plain strings resolved at runtime against the inherited
        /// BindingContext. nameof only checks at compile time that each name exists on
        /// FirstPageViewModel.
        /// </summary>
        private void InitializeLayout()
        {
            var entryCognome = new Entry { Placeholder = "Cognome" };
            // TwoWay makes typed text flow back into the view model, not just display it.
            entryCognome.SetBinding(Entry.TextProperty, nameof(FirstPageViewModel.Cognome), BindingMode.TwoWay);
            // Each entry gets its own behavior bound to a separate command property, so the view
            // model can shake one field without moving the others.
            entryCognome.Behaviors.Add(CreateShakeBehavior(nameof(FirstPageViewModel.ShakeCommandCognome)));
            entryCognome.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));

            var entryNome = new Entry { Placeholder = "Nome" };
            entryNome.SetBinding(Entry.TextProperty, nameof(FirstPageViewModel.Nome), BindingMode.TwoWay);
            entryNome.Behaviors.Add(CreateShakeBehavior(nameof(FirstPageViewModel.ShakeCommandNome)));
            entryNome.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));

            var labelPrefisso = new Label { VerticalTextAlignment = TextAlignment.Center };
            labelPrefisso.SetBinding(Label.TextProperty, nameof(FirstPageViewModel.PrefissoScelto));

            var framePrefisso = new Frame { Padding = new Thickness(10), HasShadow = false, Content = labelPrefisso };
            // The frame also sits inside rigaCellulare, which is bound to
            // IsVisibleRegistrazioneConCellulare. The prefix therefore shows only when both flags
            // are true.
            framePrefisso.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellularePersonalizzata));
            framePrefisso.SetBinding(BackgroundColorProperty, nameof(FirstPageViewModel.ColoreBackgroundelementi));
            var tapPrefisso = new TapGestureRecognizer();
            // Tapping anywhere on the framed prefix label runs ShowDialogPrefissiCommand.
            tapPrefisso.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FirstPageViewModel.ShowDialogPrefissiCommand));
            framePrefisso.GestureRecognizers.Add(tapPrefisso);

            var entryCellulare = new Entry { Placeholder = "Numero di cellulare", Keyboard = Keyboard.Telephone, HorizontalOptions = LayoutOptions.FillAndExpand };
            entryCellulare.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellularePersonalizzata));
            entryCellulare.SetBinding(BackgroundColorProperty, nameof(FirstPageViewModel.ColoreBackgroundelementi));
            entryCellulare.SetBinding(Entry.TextColorProperty, nameof(FirstPageViewModel.FontColoreAttivo));
            entryCellulare.SetBinding(Entry.TextProperty, nameof(FirstPageViewModel.NCellulare), BindingMode.TwoWay);
            entryCellulare.Behaviors.Add(CreateShakeBehavior(nameof(FirstPageViewModel.ShakeCommandC)));

            var rigaCellulare = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { framePrefisso, entryCellulare } };
            rigaCellulare.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));

            var rigaCondizioni = CreateConsentRow("Accetto le condizioni generali", nameof(FirstPageViewModel.CondizioniGenerali), nameof(FirstPageViewModel.CondizioniGeneraliCommand));
            var rigaPrivacy = CreateConsentRow("Accetto l'informativa sulla privacy", nameof(FirstPageViewModel.Privacy), nameof(FirstPageViewModel.PrivacyCommand));
            // Passing null for the command leaves the marketing label without a tap handler; only
            // the checkbox toggles the consent.
            var rigaMarketing = CreateConsentRow("Acconsento alle comunicazioni commerciali", nameof(FirstPageViewModel.Marketing), null);

            var btnRegistra = new Button { Text = "Registrati" };
            btnRegistra.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.RegistraCommand));
            btnRegistra.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));
            // Enabled state is bound apart from visibility, so the button can be shown but greyed
            // out.
            btnRegistra.SetBinding(IsEnabledProperty, nameof(FirstPageViewModel.IsEnableBtnRegistra));

            // Login shares the number row: the password, its button and the recovery hide with it.
            var entryPassword = new Entry { Placeholder = "Password", IsPassword = true };
            entryPassword.SetBinding(Entry.TextProperty, nameof(FirstPageViewModel.Password), BindingMode.TwoWay);
            entryPassword.Behaviors.Add(CreateShakeBehavior(nameof(FirstPageViewModel.ShakeCommandP)));
            entryPassword.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));

            var btnEntra = new Button { Text = "Entra" };
            btnEntra.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.LoginCommand));
            btnEntra.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));

            var btnRecuperaPassword = new Button { Text = "Recupera password" };
            btnRecuperaPassword.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.RecuperaPasswordCommand));
            btnRecuperaPassword.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));

            var btnFacebook = new Button { Text = "Entra con Facebook" };
            // With no IsVisible binding this button stays visible whichever flags the view model
            // sets.
            btnFacebook.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.LoginFacebookCommand));

            var btnGoogle = new Button { Text = "Entra con Google" };
            btnGoogle.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.LoginGoogleCommand));
            btnGoogle.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleGoogleAuth));

            var btnApple = new Button { Text = "Entra con Apple" };
            btnApple.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.LoginAppleCommand));
            btnApple.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleAppleLogin));

            var btnElencoBarbieri = new Button { Text = "Elenco barbieri" };
            btnElencoBarbieri.SetBinding(Button.CommandProperty, nameof(FirstPageViewModel.ElencoBarbieriCommand));

            var refreshView = new RefreshView
            {
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Padding = new Thickness(20),
                        Spacing = 12,
                        Children = { entryCognome, entryNome, rigaCellulare, rigaCondizioni, rigaPrivacy, rigaMarketing, btnRegistra,
                            entryPassword, btnEntra, btnRecuperaPassword, btnFacebook, btnGoogle, btnApple, btnElencoBarbieri }
                    }
                }
            };
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(FirstPageViewModel.RefreshCommand));
            // TwoWay lets a pull gesture set IsWaiting to true in the view model alongside running
            // RefreshCommand. The view model must set it back to false to stop the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(FirstPageViewModel.IsWaiting), BindingMode.TwoWay);

            var indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Bound to the same IsWaiting as the RefreshView, so any work that raises the flag
            // also starts this indicator.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(FirstPageViewModel.IsWaiting));

            // Both children share the grid's single cell. The indicator, added last, is drawn over
            // the centre of the scrolling content.
            Content = new Grid { Children = { refreshView, indicator } };
        }

        /// <summary>
        /// Builds one checkbox and label row whose bindings resolve against the context the row
        /// inherits from the page. Like most of the page, the row hides with
        /// IsVisibleRegistrazioneConCellulare.
        /// </summary>
        private static View CreateConsentRow(string testo, string proprietaConsenso, string proprietaComando)
        {
            var checkBox = new CheckBox();
            checkBox.SetBinding(CheckBox.IsCheckedProperty, proprietaConsenso, BindingMode.TwoWay);

            var label = new Label { Text = testo, VerticalTextAlignment = TextAlignment.Center };
            // A null command name means the label is plain text with no gesture.
            if (proprietaComando != null)
            {
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, proprietaComando);
                label.GestureRecognizers.Add(tap);
            }

            var riga = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { checkBox, label } };
            riga.SetBinding(IsVisibleProperty, nameof(FirstPageViewModel.IsVisibleRegistrazioneConCellulare));
            return riga;
        }

        private static ShakeBehavior CreateShakeBehavior(string proprietaComando)
        {
            var behavior = new ShakeBehavior();
            // OneWayToSource means the behavior's command is written into the view model property.
            // Nothing set on the view model flows back into the behavior.
            behavior.SetBinding(ShakeBehavior.ShakeCommandProperty, proprietaComando, BindingMode.OneWayToSource);
            return behavior;
        }

        /// <summary>
        /// Gives the view model a command that slides the attached view left and right. Behaviors
        /// do not inherit the view's BindingContext, so this class copies it over and follows later
        /// changes itself.
        /// </summary>
        private class ShakeBehavior : Behavior<View>
        {
            /// <summary>
            /// The property defaults to OneWayToSource as well, matching the binding mode set when
            /// the behavior is created.
            /// </summary>
            public static readonly BindableProperty ShakeCommandProperty =
                BindableProperty.Create(nameof(ShakeCommand), typeof(ICommand), typeof(ShakeBehavior), null, BindingMode.OneWayToSource);

            private View _view;

            public ICommand ShakeCommand
            {
                get => (ICommand)GetValue(ShakeCommandProperty);
                set => SetValue(ShakeCommandProperty, value);
            }

            protected override void OnAttachedTo(View bindable)
            {
                base.OnAttachedTo(bindable);
                _view = bindable;
                // The command is created before the context is copied on the next line, so the
                // view model receives a ready command as soon as the binding resolves.
                ShakeCommand = new Command(async () => await ShakeAsync());
                BindingContext = bindable.BindingContext;
                // Keeps the behavior's context in step if the page's binding context is set or
                // replaced after attachment.
                bindable.BindingContextChanged += OnViewBindingContextChanged;
            }

            protected override void OnDetachingFrom(View bindable)
            {
                bindable.BindingContextChanged -= OnViewBindingContextChanged;
                // Clearing the view turns a command still held by the view model into a no-op,
                // through the check in ShakeAsync.
                _view = null;
                base.OnDetachingFrom(bindable);
            }

            private void OnViewBindingContextChanged(object sender, EventArgs e)
            {
                BindingContext = ((BindableObject)sender).BindingContext;
            }

            /// <summary>
            /// Runs five 50 ms moves, to −15, +15, −10, +10 and back to 0 on the horizontal axis,
            /// about 250 ms in all. The view ends at its original translation because the last move
            /// returns it to 0.
            /// </summary>
            private async Task ShakeAsync()
            {
                if (_view == null)
                    return;

                await _view.TranslateTo(-15, 0, 50);
                await _view.TranslateTo(15, 0, 50);
                await _view.TranslateTo(-10, 0, 50);
                await _view.TranslateTo(10, 0, 50);
                await _view.TranslateTo(0, 0, 50);
            }
        }
    }
}
