/*
 * Holds one address, used for both billing and shipping in OrderDataModel. With [DataContract] on
 * the class, serializers that honor data contracts, such as Newtonsoft.Json, bind only DataMember
 * properties under their snake_case keys, so "zip_code" fills ZipCode and a property without
 * DataMember stays null.
 */
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class AddressModel
    {
        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }
        [DataMember(Name = "last_name")]
        public string LastName { get; set; }
        [DataMember(Name = "company")]
        public string Company { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "address1")]
        public string Address1 { get; set; }
        [DataMember(Name = "address2")]
        public string Address2 { get; set; }
        [DataMember(Name = "zip_code")]
        public string ZipCode { get; set; }
        [DataMember(Name = "city")]
        public string City { get; set; }
        [DataMember(Name = "country_code")]
        public string CountryCode { get; set; }
    }
}
