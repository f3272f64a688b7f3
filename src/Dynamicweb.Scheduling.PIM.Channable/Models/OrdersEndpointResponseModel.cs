/*
 * Response body with an integer total and the OrderModel list; a missing "orders" key leaves
 * Orders null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class OrdersEndpointResponseModel
    {
        [DataMember(Name = "total")]
        public int Total { get; set; }
        [DataMember(Name = "orders")]
        public List<OrderModel> Orders { get; set; }
    }
}
