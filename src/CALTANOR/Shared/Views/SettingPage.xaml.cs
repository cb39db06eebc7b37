/*
 * Settings screen whose button click replaces the whole app's root page with a new PinPage.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALTANOR.Shared.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingPage : ContentPage
	{

        bool kioskmode;
        Dictionary<string, string> appEndPoints;

		public SettingPage()
		{
			InitializeComponent();
		}

        private void OnButtonClicked(object sender, EventArgs e)
		{
            // Assigning MainPage replaces the root rather than pushing, so there is no back
            // navigation to this page.
            App.Current.MainPage = new PinPage();
        }
	}
}
