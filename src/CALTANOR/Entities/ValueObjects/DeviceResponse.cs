/*
 * A message received from a device, made of a type and a data payload, serialized as type and
 * data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CALTANOR.Entities.ValueObjects
{
    public class DeviceResponse
    {
        private DeviceResponseType deviceResponseType;
        private DeviceResponseData deviceResponseData;

        [JsonProperty(PropertyName = "data")]
        public DeviceResponseData DeviceResponseData
        {
            get
            {
                return deviceResponseData;
            }
            set
            {
                this.deviceResponseData = value;
            }
        }

        /// <summary>
        /// Unlike DeviceRequest's type, no StringEnumConverter is applied, so serializing writes
        /// this enum as its number.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public DeviceResponseType DeviceResponseType
        {
            get
            {
                return deviceResponseType;
            }
            set
            {
                this.deviceResponseType = value;
            }
        }
    }
}
