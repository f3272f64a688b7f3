/*
 * One product line of an order: Price and Shipping bind as decimal and Quantity as int, while id,
 * ean and title bind as strings.
 */
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class ProductModel
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "ean")]
        public string Ean { get; set; }
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "price")]
        public decimal Price { get; set; }
        [DataMember(Name = "quantity")]
        public int Quantity { get; set; }
        [DataMember(Name = "shipping")]
        public decimal Shipping { get; set; }
    }
}
