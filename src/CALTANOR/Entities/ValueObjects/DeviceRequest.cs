/*
 * A message sent to a device, serialized by Newtonsoft.Json as id, data and type. Each property
 * simply wraps a private field. The type is written as the enum member's name, not its number,
 * because of StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CALTANOR.Entities.ValueObjects
{
    public class DeviceRequest
    {
        private int id;
        private DeviceMessageType deviceMessageType;
        private DeviceRequestData deviceRequestData;

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                this.id = value;
            }
        }

        [JsonProperty(PropertyName = "data")]
        public DeviceRequestData DeviceRequestData
        {
            get
            {
                return deviceRequestData;
            }
            set
            {
                this.deviceRequestData = value;
            }
        }

        /// <summary>
        /// Renaming a DeviceMessageType member changes the text sent on the wire.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "type")]
        public DeviceMessageType DeviceMessageType
        {
            get
            {
                return deviceMessageType;
            }
            set
            {
                deviceMessageType = value;
            }
        }
    }
}
