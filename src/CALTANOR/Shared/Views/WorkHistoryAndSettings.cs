using Xamarin.Forms;

namespace CALTANOR.Shared.Views
{
    /// <summary>
    /// Toolbar of the page on screen: its items are switched off while a list syncs and on again
    /// once it has loaded.
    /// </summary>
    public static class WorkHistoryAndSettings
    {
        public static void toolbarEnableDisable(bool enable)
        {
            var page = (Application.Current.MainPage as NavigationPage)?.CurrentPage ?? Application.Current.MainPage;
            foreach (var item in page.ToolbarItems)
            {
                item.IsEnabled = enable;
            }
        }
    }
}
