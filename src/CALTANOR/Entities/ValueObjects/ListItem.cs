/*
 * A row for an activity list, giving a localized IN or OUT label, fixed en-US time text and a sync
 * color name.
 */
using System;
using System.Globalization;
using FentaZa.Core.Locale;

namespace CALTANOR.Entities.ValueObjects
{
    public class ListItem
    {
        public string ActivityName
        {
            get
            {
                // Any Event other than In is labeled OUT.
                if (Event == (int) Enums.Event.In)
                {
  
                    return L10N.Localize("IN");
                }

                return L10N.Localize("OUT");
            }

            private set { }
        }

        public int Event { get; set; }

        public DateTime Time { get; set; }

        public bool Synchronized { get; set; }

        public string ColorStatus => Synchronized ? "White" : "Yellow";

        public string TimeToString
        {
            // The fixed en-US culture keeps AM/PM and date order the same on any device; 14:05
            // renders as 2:05 PM, with two spaces before the hour.
            get { return this.Time.ToString("M/d/yyyy  h:mm tt", CultureInfo.CreateSpecificCulture("en-us")); }
            private set { }
        }
    }
}
