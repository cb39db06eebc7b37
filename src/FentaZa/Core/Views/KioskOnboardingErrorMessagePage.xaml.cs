/*
 * Shows the given error text on a page whose about area, when tapped, opens an alert with the
 * shared app's about information.
 */
using CALTANOR.Entities.ValueObjects;
using CALTANOR.Shared;
using FentaZa.Core.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CALTANOR.Shared.Views;

namespace FentaZa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KioskOnboardingErrorMessagePage : ContentPage
    {
        public KioskOnboardingErrorMessagePage(string message)
        {
            InitializeComponent();
            // The tap recognizer is added in code after InitializeComponent, because aboutList
            // exists only once the XAML is loaded.
            this.aboutList.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer()
            {
                Command = new Xamarin.Forms.Command(() =>
                    {
                        DisplayAlert("About", global::CALTANOR.Shared.App.GetAboutInfo(), "Close");
                    }
                ),
            });
            lblMessage.Text = message;
        }
    }
}
