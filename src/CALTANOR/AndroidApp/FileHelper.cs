using System.IO;
using CALTANOR.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(CALTANOR.AndroidApp.FileHelper))]
namespace CALTANOR.AndroidApp
{
    /// <summary>
    /// Keeps local files (the SQLite database) in the app's private files folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, filename);
        }
    }
}
