/*
 * Handles a password-recovery request from the first page. It checks the typed phone number,
 * counts validated attempts in Settings, and once more than three have been made it offers to
 * write an email to support instead. Otherwise, when online, it asks for a reply email address,
 * checks its format and that the backend knows it, then posts the prefix, number and email as JSON
 * to a recovery function. The message shown depends on whether the reply text contains "OK".
 * IsWaiting brackets the request, and Analytics events mark the start, a transport failure and a
 * rejected reply.
 */
using Acr.UserDialogs;
using ObneLin.Helpers;
using ObneLin.Resources;
using ObneLin.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObneLin.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigatedAware
    {


        /// <summary>
        /// Returns without contacting the server when validation fails, the attempt limit is
        /// passed, the prompt is cancelled or the email is rejected. All feedback goes through
        /// alerts on the current main page.
        /// </summary>
        public async Task RecuperoPassword()
        {
            Analytics.TrackEvent("Login | RecuperaPassword");

            #region VERIFICA COMPLETEZZA CELLULARE

            // Stays true only if every check passes. The checks do not return early, so one input
            // can raise two alerts: "12ab" is shorter than 9 characters and is also not all
            // digits.
            bool primoControllo = true;

            if (NCellulare == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgCellularePresente, AppResources.AlertOK);
                // The missing-number case runs ShakeCommandP, while the length and digit failures
                // run ShakeCommandC.
                ShakeCommandP.Execute(null);
                primoControllo = false;
            }
            else if (NCellulare.Length < 9)
            {
                // Any value under 9 characters stops here; for example, "12345678" has 8
                // characters and fails.
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);

                ShakeCommandC.Execute(null);

                primoControllo = false;
            }

            // The null test is needed because the null case falls through to this check. An empty
            // string is caught by the length check, and All returns true for it, so it gets no
            // second alert.
            if (NCellulare != null && !NCellulare.All(char.IsDigit))
              {
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);

                ShakeCommandC.Execute(null);

                primoControllo = false;
              }
              #endregion

                  if (primoControllo)
                      {
                      #region CONTROLLO NUMERO DI RICHIESTE EFFETTUATO
                      // Counts only attempts that passed validation and is incremented before the
                      // limit test, so attempts 1 to 3 go on and the fourth is the first blocked.
                      // This code never resets it.
                      Settings.NumeroRichiestePassword++;

                    if (Settings.NumeroRichiestePassword > 3)
                        {
                    // Only a Yes answer opens the mail composer; both answers end the method at
                    // the return below.
                    bool risposta= await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertRichiesteMassimeRaggiunte, AppResources.Si, AppResources.No);

                    if(risposta == true)
                        {
                        var recipients = new List<string>();

                        recipients.Add("help@support.example");

                            try
                            {
                                // The body is the first message with "BarberShop" replaced by the
                                // app name, then the chosen prefix joined directly to the number,
                                // then the second message.
                                await Email.ComposeAsync(new EmailMessage
                                {
                                    Subject = AppResources.RecuperoPasswordCliente,
                                    Body = AppResources.PrimoMsgRecuperoPassword.Replace("BarberShop", AppInfo.Name) + PrefissoScelto + NCellulare + AppResources.SecondoMsgRecuperoPassword,
                                    To = recipients,
                                });
                            }
                            catch (FeatureNotSupportedException fbsEx)
                            {
                                // Email is not supported on this device
                            }
                            catch (Exception ex)
                            {
                                // Some other exception occurred
                            }
                        }

                    // Once over the limit, the method always ends here, whatever the answer or the
                    // composer's outcome.
                    return;
                        }

                #endregion
                // When this reports no connection, only the Internet alert at the end is shown.
                if (NetworkCheck.IsInternet())
                      {
                        // Applies the same rule as the earlier checks: at least 9 characters, all
                        // digits.
                        if (NCellulare.Length > 8 && NCellulare.All(char.IsDigit))
                            {
                            #region INVIA EMAIL RECUPERA PASSWORD
                            string email = "";

                            bool isInviaEmail = false;

                            // Shows an email-keyboard prompt with empty text. If it is cancelled
                            // or left blank, isInviaEmail stays false and the method ends without
                            // a message.
                            var emailPopup = await UserDialogs.Instance.PromptAsync(new PromptConfig
                            {
                                InputType = InputType.Email,
                                OkText = AppResources.MsgRecupera,
                                CancelText = AppResources.MsgAnnulla,
                                IsCancellable = true,
                                Message = AppResources.MsgRecuperaLungo,
                                Title = AppResources.RecuperoPasswordCliente,
                                Text = ""
                            });

                            if (emailPopup.Ok)
                            {
                                if (!String.IsNullOrWhiteSpace(emailPopup.Text))
                                {
                                    email = emailPopup.Text;
                                    if (!Utility.IsValidEmail(email))
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.MsgValidazioneEmail, AppResources.AlertOK);
                                        isInviaEmail = false;
                                    }
                                    else
                                    {
                                        // The address must pass Utility.IsValidEmail and then be
                                        // confirmed by the helper; only then is sending allowed.
                                        var emailEsiste = await Helpers.LeggiInformazioniMancanti.VerificaEmail(email);

                                        if (!emailEsiste)
                                        {
                                            await Application.Current.MainPage.DisplayAlert(email, AppResources.QuestoIndirizzoEmailNonEsiste, AppResources.AlertOK);
                                           isInviaEmail = false;
                                        }
                                        else
                                        {
                                            isInviaEmail = true;
                                        }
                                    }
                                }

                            }

                            if (isInviaEmail == true)
                            {
                                // Set before the request and cleared after the try block. Because
                                // any exception is caught into ex, the flag is cleared on failure
                                // as well.
                                IsWaiting = true;
                                Exception ex = null;
                                var result = "";

                                try
                                {
                                    using (var client = new HttpClient())
                                    {
                                        string apiUrl = @"https://functions.example/api/InviaPasswordCliente";
                                        var headers = client.DefaultRequestHeaders;
                                        // The key is fetched for this URL and sent in the
                                        // x-functions-key header, which Azure Functions reads as a
                                        // function key.
                                        string key = await Helpers.LeggiInformazioniMancanti.RecuperaKey(apiUrl);
                                        headers.Add("x-functions-key", key);
                                        headers = null;

                                        // Serialized as a flat JSON object with the keys
                                        // prefissoncellulare, ncellulare, nomeapp (fixed to
                                        // "ObneLin") and emailrisposta.
                                        Dictionary<string, string> myResponse = new Dictionary<string, string>();
                                        myResponse.Add("prefissoncellulare", PrefissoScelto);
                                        myResponse.Add("ncellulare", NCellulare);
                                        myResponse.Add("nomeapp", "ObneLin");
                                        myResponse.Add("emailrisposta", email);

                                        var responseContent = new StringContent(JsonConvert.SerializeObject(myResponse), Encoding.UTF8, "application/json");
                                        // The HTTP status is not read; the outcome is judged only
                                        // from the body text read next.
                                        var response = await client.PostAsync($"{apiUrl}", responseContent);

                                        result = await response.Content.ReadAsStringAsync();
                                    }
                                }
                                catch (Exception e)
                                {
                                    ex = e;

                                }

                                IsWaiting = false;

                                if (ex != null)
                                {
                                    // A transport or key failure is only logged, and the user sees
                                    // no alert.
                                    Analytics.TrackEvent("Login | RecuperaPassword | KO");
                                }
                                else
                                {
                                    // A substring test, so any body that contains "OK" anywhere
                                    // counts as success.
                                    if (result.Contains("OK"))
                                    {
                                        // Picks the email confirmation when a reply address was
                                        // entered, otherwise the SMS one.
                                        if (!String.IsNullOrEmpty(email))
                                        {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgRecuperoPswConEmail, AppResources.AlertOK);
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgRecuperoPswConSms, AppResources.AlertOK);
                                        }
                                    }
                                    else
                                    {
                                        // Any other reply is logged as not valid and reported as
                                        // an invalid phone number.
                                        Analytics.TrackEvent("Login | RecuperaPassword | NON VALIDO");
                                        await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgCellulareValido, AppResources.AlertOK);
                                    }
                                }

                            }
                        }
                        else
                        {
                             // Shown when the number fails the length-or-digits rule above.
                             await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgCellulareValido, AppResources.AlertOK);
                        }
                        #endregion
                    }
                    else
                      {
                        // Shown when NetworkCheck finds no connection; nothing is sent.
                        await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                    }
                }
        
        }
    }
}
