/*
 * Sends an App Center Analytics event whose detail text is split into chunks of at most 125
 * characters, one custom property per chunk, to fit the length limit noted below.
 */
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FentaZa.Core.Utilities
{
    public  class  AppCenterEventHelper
    {
        //string length (125) restriction on custom properties,event name length (30). 
        public static Task LogEvent(string eventName, string details)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            const int propertySize = 125;
            // For 300 characters this gives 2 whole chunks, property0 and property1, and a
            // 50-character remainder stored as "property LAST". Empty details give no properties.
            int nWholePropertiesNeeded = (details.Length / propertySize);
            var restChar = details.Length % propertySize;
            var startCharIndex = 0;
            for (int i = 0; i < nWholePropertiesNeeded; i++)
            {
                properties.Add("property" + i, details.Substring(startCharIndex, propertySize));
                startCharIndex += propertySize;
            }
           
            if (restChar > 0)
            {
                properties.Add("property LAST", details.Substring(startCharIndex, restChar));
            } 

            Analytics.TrackEvent(eventName, properties);
            // TrackEvent is called synchronously, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
