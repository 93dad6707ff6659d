/*
 * Declares a request and a response for a subscription status check as DataContract classes, so
 * each DataMember property is serialized under its own name. The request carries the machine,
 * product, version, send time and activation key. The response repeats machine and product and
 * adds a minimum and maximum product version, start and expiry dates, an expired flag, two renewal
 * URLs, a certificate and an error text.
 */
using System;
using System.Runtime.Serialization;


namespace ZalriDor.Security
{
    [DataContract]
    public class SubscriptionStatusResponse
    {
        public SubscriptionStatusResponse() { }
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string MachineID { get; set; }

        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public string ProductVersionMin { get; set; }

        [DataMember]
        public string ProductVersionMax { get; set; }

        /// <summary>
        /// DateTime members that are never set serialize as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime RespSent { get; set; }

        [DataMember]
        public bool Expired { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime ExpireDate { get; set; }

        [DataMember]
        public string RenewUrl { get; set; }

        [DataMember]
        public string RenewUrlEmb { get; set; }

        [DataMember]
        public string Certificate { get; set; }

        [DataMember]
        public string Error { get; set; }
    }
    [DataContract]
    public class SubscriptionStatusReq
    {
        public SubscriptionStatusReq() { }
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string MachineID { get; set; }

        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public DateTime ReqSent { get; set; }

        [DataMember]
        public string ActivationKey { get; set; }
    }
}
