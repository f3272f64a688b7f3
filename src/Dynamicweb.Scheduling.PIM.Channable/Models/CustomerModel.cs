/*
 * Holds the customer part of an order; only the five DataMember properties bind, under keys such
 * as "first_name" and "phone", and an absent key leaves its property null.
 */
using System.Runtime.Serialization;

namespace Dynamicweb.Scheduling.PIM.Channable.Models
{
    [DataContract]
    public class CustomerModel
    {
        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }
        [DataMember(Name = "last_name")]
        public string LastName { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "phone")]
        public string Phone { get; set; }
        [DataMember(Name = "company")]
        public string Company { get; set; }
    }
}
