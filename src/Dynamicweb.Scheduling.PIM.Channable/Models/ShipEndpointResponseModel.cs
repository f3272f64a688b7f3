/*
 * Two-string reply: "status" and "message" bind to Status and Message.
 */
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class ShipEndpointResponseModel
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
