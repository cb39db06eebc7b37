/*
 * Log categories; Unhandled is 0, so it is the enum's default value.
 */
namespace FentaZa.Core.Entities.Enums
{
    public enum LogType
    {
        Unhandled = 0,
        All = 1,
    }
}
