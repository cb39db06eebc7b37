/*
 * Turns an exception and its chain of inner exceptions into one text block. Each exception adds
 * its message and stack trace, outermost first. The block ends with the caller's member name, file
 * path and line number, which the caller-info attributes fill in.
 */
using System;
using System.Text;

namespace FentaZa.Core.Utilities
{
    public static class FlattenExceptionExtension
    {
        public static string FlattenException(this Exception exception, 
            [System.Runtime.CompilerServices.CallerMemberName]string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            var stringBuilder = new StringBuilder();

            // Follows InnerException until it is null. A null exception adds no exception text,
            // only the three caller lines.
            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                // An exception that was never thrown has no stack trace, so this adds an empty
                // line.
                stringBuilder.AppendLine(exception.StackTrace);

                exception = exception.InnerException;
            }
            stringBuilder.AppendLine("CallerMemberName:" + memberName);
            stringBuilder.AppendLine("CallerFilePath:" + sourceFilePath);
            stringBuilder.AppendLine($"CallerLineNumber:{sourceLineNumber}");   
            return stringBuilder.ToString();
        }
    }
}
