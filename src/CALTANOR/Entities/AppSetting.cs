/*
 * A key/value setting row whose constructor gives every new instance a fresh GUID string as Id.
 */
using System;

namespace CALTANOR.Entities
{
    public class AppSetting
    {
        public AppSetting()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
