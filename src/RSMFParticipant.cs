/*
 * Holds one participant for JSON output: id and display fixed at construction, optional avatar,
 * email and account id, and custom fields that KVPConverter writes as name/value objects.
 * JsonSerialize ignores nulls, so optional fields that were never set do not appear.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Relativity.RSMF
{
    internal class RSMFParticipant : IRSMFCustomDataDto
    {
        public string id { get; }

        public string display { get; }

        public string avatar { get; set; }

        public string email { get; set; }

        public string account_id { get; set; }

        private Dictionary<string,string> CustomData;
    
        [JsonConverter(typeof(KVPConverter))]
        public IReadOnlyDictionary<string, string> custom 
        {
            get {
                return CustomData;
            }        
        }

        public void AddCustomField(string name, string value)
        {
            // The dictionary is created on first use, so custom stays null and out of the JSON
            // until a field is added; a repeated name replaces its value.
            if (this.CustomData == null)
                this.CustomData = new Dictionary<string, string>();

            this.CustomData[name] = value;
        }
        
        public RSMFParticipant (string Id, string Display)
        {
            id = Id;
            display = Display;
        }

        public string JsonSerialize()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };

            return JsonConvert.SerializeObject(this, settings);
        }
    }
}
