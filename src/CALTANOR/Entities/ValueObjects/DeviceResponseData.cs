/*
 * The payload of a device reply, mixing free text fields with identifiers and two enum values.
 * Feedback and ErrorType go through StringEnumConverter, so they travel as member names; the rest
 * are strings. Several properties wrap private fields while the later ones are auto-properties,
 * with no difference in behavior.
 */
using CALTANOR.Entities.ValueObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace CALTANOR.Entities.ValueObjects
{
    public class DeviceResponseData
    {
        private string text;
        private string errorType;
        private string status;
        private string image;
        private string message;
        private string requestId;
        private DeviceResponseFeedback feedback;
        private string userId;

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

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                this.status = value;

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

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                this.message = value;
            }
        }

        /// <summary>
        /// Explicit camelCase names fix the JSON keys regardless of the C# property name.
        /// </summary>
        [JsonProperty(PropertyName = "requestId")]

        public string RequestId
        {
            get
            {
                return requestId;
            }
            set
            {
                this.requestId = value;
            }
        }

        /// <summary>
        /// Feedback has no JsonProperty, so its key is the C# name Feedback.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceResponseFeedback Feedback
        {
            get
            {
                return feedback;
            }
            set
            {
                this.feedback = value;
            }
        }


        /// <summary>
        /// An errorType text that matches no DeviceResponseErrorType member makes
        /// StringEnumConverter fail when deserializing.
        /// </summary>
        [JsonProperty(PropertyName = "errorType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceResponseErrorType ErrorType { get; set; }

        [JsonProperty(PropertyName = "userId")]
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

        /// <summary>
        /// ImageQuality is kept as a string, not parsed to a number.
        /// </summary>
        [JsonProperty(PropertyName = "imageQuality")]
        public string ImageQuality { get; set; }

        [JsonProperty(PropertyName = "templateEnroll")]
        public string TemplateEnroll { get; set; }


        /// <summary>
        /// The JSON key is Kiosk_ID, a different casing style from the other keys in this class.
        /// </summary>
        [JsonProperty(PropertyName = "Kiosk_ID")]
        public string KioskId { get; set; }
    }
}
