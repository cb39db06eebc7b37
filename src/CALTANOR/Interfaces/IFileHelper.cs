/*
 * Maps a file name to a platform-specific local file path.
 */
namespace CALTANOR.Interfaces
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }

}
