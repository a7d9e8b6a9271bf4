/*
 * Code-behind handlers for a price-list page that keep the view model's cart state (CartInfo, the
 * row-count badge and cart visibility) in step with +/- button taps and stepper changes. Each
 * handler reaches the view model through BindingContext. It finds the tapped row's Label by
 * walking up the sender's Parent chain, then reads the label's Text as the action and its ClassId
 * as the article code. Both cart handlers clear the search text on the view model and the search
 * bar, then return focus to the list. When no items are listed yet, VerificaProdotti waits for the
 * list and recounts cart lines from item quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObneLin.Views
{
    using Acr.UserDialogs;
    using Global.Helper;
    using Global.Models.Ecommerce;
    using ObneLin.ViewModels;
    using Models;
    using Prism.AppModel;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using Syncfusion.SfCalendar.XForms;
    using Syncfusion.SfRating.XForms;

	public partial class ListinoArticoli
    {
        public ListinoArticoli()
        {
            InitializeComponent();
            // The loading indicator is visible from the moment the page is built.
            this.IsLoading.IsVisible = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page leaves only if
            // BackCommand navigates.
            this.ArticoliViewModel.BackCommand.Execute();
            return true;
        }

        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            // Unfocusing the search bar after a submitted search hides the on-screen keyboard.
            this.searchBar.Unfocus();
        }

        private async void Updt_Clicked(object sender, EventArgs e)
        {
            ViewModels.ListinoArticoliViewModel art = this.BindingContext as ViewModels.ListinoArticoliViewModel;
            // An empty cart only shows an alert and skips the row lookup, but the list still gets
            // focus at the end.
            if (art.CartInfo.Count == 0)
            {
                await this.DisplayAlert("Alert", "ObneLin", "Non ci sono articoli nel carrello!", "ok");
                await Task.CompletedTask;
            }
            else
            {
                Button bnt = (Button)sender;
                var stack = (StackLayout)bnt.Parent;

                try
                {
                    // The first Label child of the button's StackLayout is taken. A different
                    // layout, or a missing Label, throws here or on the next line, and the catch
                    // below shows the message as an alert.
                    var leftLabel = (Label)stack.Children.FirstOrDefault(y => y.GetType() == typeof(Label));

                    string val = leftLabel.Text;
                    string cod = leftLabel.ClassId;
                    art.TestoRicerca = null;
                    this.searchBar.Text = String.Empty;
                    // "+" always appends a new Cart with quantity 1, even if a line for that code
                    // already exists. For example, two taps on code A give two lines and a badge
                    // of 2. Any other text removes a line.
                    if (val.Equals("+"))
                {
                    art.CartInfo.Add(new Cart(
                        cod,
                        1));
                }
                else
                {
                    // Only the first line with that code is removed, and a code that is not in the
                    // cart changes nothing.
                    var riga = art.CartInfo.FirstOrDefault(x => x.Cod == cod);
                    if (riga != null)
                        art.CartInfo.Remove(riga);
                }

                    // Shortcut visibility and the badge follow CartInfo.Count after the change.
                    if (art.CartInfo.Count == 0)
                    {
                        art.IsVisibleCarrello = false;
                        art.NRigheCarrello = 0;
                        art.TestoRicerca = null;
                        this.searchBar.Text = String.Empty;
                    }
                    else
                    {
                        art.IsVisibleCarrello = true;
                        art.NRigheCarrello = art.CartInfo.Count;
                        art.TestoRicerca = null;
                        this.searchBar.Text = String.Empty;
                    }
                }
                catch (Exception ex)
                {
                    await this.DisplayAlert("Alert", "ObneLin", ex.Message, "ok");
                }
            }

            // Focus returns to the list on every path, including the empty-cart alert and a caught
            // exception.
            this.dataListinoArticoli.Focus();
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.TappedPeriod();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void TappedPeriod()
        {
            // RaiseChild moves ricercaGrid to the top of ricercaContent's z-order, so the search
            // grid draws above its siblings.
            this.ricercaContent.RaiseChild(this.ricercaGrid);
            this.dataListinoArticoli.Focus();
        }

        private async void Stepper_Validating(object sender, ValueChangedEventArgs e)
        {
            try
            {
                ViewModels.ListinoArticoliViewModel art = this.BindingContext as ViewModels.ListinoArticoliViewModel;
                // With items listed, this branch only refreshes the badge from CartInfo.Count and
                // leaves CartInfo unchanged.
                if (art.ListaDaVisualizzare.Any())
                {
                    Stepper stepper = (Stepper)sender;
                    var stackO = (StackLayout)stepper.Parent;
                    // The stepper sits in a StackLayout whose parent Grid holds the row's Label. A
                    // row without a Label returns before any state changes.
                    var stack = (Grid)stackO.Parent;
                    var leftLabel = (Label)stack.Children.FirstOrDefault(y => y.GetType() == typeof(Label));

                    if(leftLabel is null)
                        return;

                    string val = leftLabel.Text;
                    string cod = leftLabel.ClassId;
                    art.TestoRicerca = null;
                    this.searchBar.Text = String.Empty;

                    art.IsVisibleCarrello = true;
                    art.NRigheCarrello = art.CartInfo.Count;
                    art.TestoRicerca = null;
                    this.searchBar.Text = String.Empty;
                }
                else
                {
                    // With no items listed, the cart state is rebuilt from item quantities
                    // instead.
                    await VerificaProdotti();
                    await Task.CompletedTask;
                }

                this.dataListinoArticoli.Focus();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void OnDisappearing()
        {

            try
            {
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task VerificaProdotti()
        {
            try
            {
                List<Cart> listCart = null;
                ListinoArticoliViewModel articoli = this.BindingContext as ListinoArticoliViewModel;
                
                if(articoli is null)
                    return;

                // Counters are reset first, so the badge stays hidden if the list never arrives or
                // turns out to be empty.
                articoli.IsVisibleCarrello = false;
                articoli.NRigheCarrello = 0;
                articoli.IsVisibleNRighe = false;

                int count = 0;

                // The loop polls every 500 ms. The check runs after each delay and breaks once
                // count exceeds 10, so there are at most 12 waits, about 6 seconds.
                while (articoli.ListaDaVisualizzare is null)
                {
                    await Task.Delay(500);

                    if (count > 10)
                        break;
                    count++;
                }

                if(articoli.ListaDaVisualizzare is null)
                    return;

                if (articoli.ListaDaVisualizzare.Any())
                {
                    // Only items with Qta > 0 become lines. For example, quantities 0, 2 and 3
                    // give two lines, so the badge reads 2 and the cart shows. The list feeds only
                    // the count and visibility; CartInfo is not replaced.
                    listCart = new List<Cart>(
                            articoli.ListaDaVisualizzare.Where(x => x.Qta > 0).Select(x => new Cart
                            {
                                Cod = x.CodArticolo,
                                Qta = x.Qta,
                            }));

                    // The row count is shown whenever items exist, even when none has a quantity.
                    articoli.IsVisibleNRighe = true;
                    articoli.NRigheCarrello = (listCart.Count == 0) ? 0 : listCart.Count;
                    articoli.IsVisibleCarrello = listCart.Any() == false ? false : true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
