/*
 * The payload of a DeviceRequest. UserId, templateData and UserIndex map to snake_case JSON names;
 * Text, Image and Rfid have no attribute, so Newtonsoft.Json uses their C# names as written.
 */
using Newtonsoft.Json;

namespace CALTANOR.Entities.ValueObjects
{
    public class DeviceRequestData
    {
        private string userId;
        private string text;
        private string image;
        private string rfid;

        [JsonProperty(PropertyName = "user_id")]
        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                this.userId = value;
            }
        }
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                this.text = value;
            }
        }

        public string Image
        {
            get
            {
                return image;
            }
            set
            {
                this.image = value;
                
            }
        }

        /// <summary>
        /// Rfid is a string here, unlike the long Rfid in UserKiosk.
        /// </summary>
        public string Rfid
        {
            get
            {
                return rfid;
            }
            set
            {
                this.rfid = value;
            }
        }

        /// <summary>
        /// The C# name is lowercase but the JSON name is template_data, so renaming the property
        /// leaves the wire name unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "template_data")]
        public string templateData { get; set; }

        [JsonProperty(PropertyName = "user_index")]
        public string UserIndex { get; set; }
    }
}
