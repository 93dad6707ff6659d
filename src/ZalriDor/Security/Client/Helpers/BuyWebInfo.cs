/*
 * Serializable data contract with the same three data members as AnnounceInfo: one flag and two
 * URL strings, without behavior.
 */
using System.Runtime.Serialization;

namespace ZalriDor.Security.Client.Helpers
{
    [DataContract]
    public class BuyWebInfo
    {
        [DataMember]
        public bool UseEmbedded { get; set; }

        [DataMember]
        public string EmbeddedUrl { get; set; }

        [DataMember]
        public string BrowserUrl { get; set; }

    }
}
