/*
 * Builds the page's layout from its markup, then attaches a new MenuViewModel as its binding
 * context. Any exception thrown during construction is caught and logged, so the caller always
 * receives a page instance.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prism.Events;
using ObneLin.Events;
using ObneLin.Models;
using Prism.Navigation;
using Plugin.FirebasePushNotification;
using ObneLin.Services.StoriesDatabaseService;
using ObneLin.Services.ImageProvider;
using Plugin.LocalNotification;
using ObneLin.Services.ConnectionService;
using Syncfusion.SfRating.XForms;
using System.Runtime.CompilerServices;
using Plugin.Media;
using System.Security.Cryptography;
using Xamarin.Forms.Internals;
using Azure.Storage.Blobs.Models;
using ObneLin.Services.UserStore;
using Azure.Storage.Blobs;
using Azure;
using FFImageLoading.Transformations;
using System.Diagnostics;
using Prism.Commands;
using Prism.Navigation.Xaml;
using ObneLin.ViewModels.Menu;
using ObneLin.Services.PannelliDomandaStore;
using Xamarin.CommunityToolkit.Extensions;
using ObneLin.Views.Feedback;
using ObneLin.Helpers;
using static Xamarin.Forms.ScrollView;


namespace ObneLin.Views
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // If InitializeComponent throws, the binding context is never set. If the view model's
            // constructor throws, the page keeps its layout but has no binding context.
            try
            {
                InitializeComponent();
                // Set after the markup is loaded, so every control the markup created inherits
                // this view model through the binding context.
                BindingContext = new MenuViewModel();
			   
            }
            catch (Exception e)
            {

                // The exception is only written to debug output and not rethrown.
                Debug.WriteLine(e.ToString());
            }
        }
    }
}
