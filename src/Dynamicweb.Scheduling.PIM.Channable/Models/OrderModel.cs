/*
 * Top level of one order: keys like "platform_id" bind through DataMember names, and Data holds
 * the nested payload.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    /// <summary>
    /// XmlRoot names the element Order only when XmlSerializer writes an OrderModel as the root;
    /// that serializer ignores DataMember, so XML child names stay the property names, such as
    /// PlatformId.
    /// </summary>
    [XmlRoot("Order")]
    [DataContract]
    public class OrderModel
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "platform_id")]
        public string PlatformId { get; set; }
        [DataMember(Name = "platform_name")]
        public string PlatformName { get; set; }
        [DataMember(Name = "channel_name")]
        public string ChannelName { get; set; }
        [DataMember(Name = "status_paid")]
        public string StatusPaid { get; set; }
        [DataMember(Name = "status_shipped")]
        public string StatusShipped { get; set; }
        [DataMember(Name = "created")]
        public string Created { get; set; }
        [DataMember(Name = "data")]
        public OrderDataModel Data { get; set; }
    }
}
