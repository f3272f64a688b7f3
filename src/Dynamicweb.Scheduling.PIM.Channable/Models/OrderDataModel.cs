/*
 * Groups an order's payload: billing and shipping share AddressModel, while customer, price and
 * the product list each bind under their own key; a missing "products" key leaves Products null
 * rather than empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class OrderDataModel
    {
        [DataMember(Name = "billing")]
        public AddressModel Billing { get; set; }
        [DataMember(Name = "shipping")]
        public AddressModel Shipping { get; set; }
        [DataMember(Name = "customer")]
        public CustomerModel Customer { get; set; }
        [DataMember(Name = "price")]
        public PriceModel Price { get; set; }
        [DataMember(Name = "products")]
        public List<ProductModel> Products { get; set; }
    }
}
