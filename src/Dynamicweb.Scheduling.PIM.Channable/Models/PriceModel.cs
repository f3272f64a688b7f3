/*
 * Money figures of an order: Subtotal, Shipping and Total bind as decimal, an absent amount stays
 * 0, and absent text fields stay null.
 */
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class PriceModel
    {
        [DataMember(Name = "currency")]
        public string Currency { get; set; }
        [DataMember(Name = "subtotal")]
        public decimal Subtotal { get; set; }
        [DataMember(Name = "shipping")]
        public decimal Shipping { get; set; }
        [DataMember(Name = "total")]
        public decimal Total { get; set; }
        [DataMember(Name = "payment_method")]
        public string PaymentMethod { get; set; }
    }
}
