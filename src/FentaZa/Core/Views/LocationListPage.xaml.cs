/*
 * Lets the user mark one location from the worker's locations. The constructor gets the locations
 * from the shared user info service, wraps each one in an unselected MLocation and binds them to
 * the list. Tapping an item selects it and clears every other selected item. ReportItemChange is
 * called for each item that changes, because MLocation raises no change notifications itself. Done
 * pops the page, and the choice remains only in the Locations collection.
 */
using System;
using System.Collections.Generic;
using CALTANOR.Entities.ValueObjects;
using FentaZa.Core.helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FentaZa.Core.Views
{
    public partial class LocationListPage : ContentPage
    {
        public CustomObservableCollection<MLocation> Locations { get; set; }

        public LocationListPage()
        {
            InitializeComponent();
            List<locations> listLocations = global::CALTANOR.Shared.App.userInfoService().GetWorkerLocations(global::CALTANOR.Shared.App.TokenService());

            Locations = new FentaZa.Core.helper.CustomObservableCollection<MLocation>();
            foreach (var location in listLocations)
            {
                Locations.Add(new MLocation { IsSelected = false, Name = location.name, Id = location.id });
            }
            this.ListViewLocation.ItemsSource = Locations;
        }

        private void ListViewLocation_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            // The item is read from the list's SelectedItem, not from e.Item.
            MLocation currentLocation = (MLocation)((ListView)sender).SelectedItem;
            currentLocation.IsSelected = true;
            Locations.ReportItemChange(currentLocation);

            foreach (MLocation location in Locations)
            {
                // The comparison is by reference. Tapping the item that is already selected keeps
                // it selected and clears nothing else.
                if (location != currentLocation)
                {
                    if (location.IsSelected)
                    {
                        location.IsSelected = false;
                        Locations.ReportItemChange(location);
                    }
                }
            }
        }

        private void btnDone_Clicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before the page is removed.
            Navigation.PopAsync();
        }
    }

    /// <summary>
    /// A row model in which Selected and Image both derive from the single _isSelected flag, so the
    /// label text and checkbox image always agree.
    /// </summary>
    public class MLocation
    {
        bool _isSelected;

        public string Selected
        {
            get
            {
                return _isSelected ? "Selected" : "   ";
            }
        }

        public string Image
        {
            get
            {
                return _isSelected ? "checked.png" : "checkmarkempty.png";
            }
        }

        public string Name { get; set; }
        public string Id { get; set; }

        public bool IsSelected
        {
            set
            {
                _isSelected = value;
            }
            get
            {
                return _isSelected;
            }
        }
        
    }
}
