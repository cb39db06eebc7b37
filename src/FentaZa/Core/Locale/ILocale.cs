/*
 * Reads the current locale string and applies a locale.
 */
namespace FentaZa.Core.Locale
{
    public interface ILocale
    {
        string GetCurrent();
        void SetLocale();
    }
}
