/*
 * Holds one patient's fields. Id comes back from AddPatient, Uuid and CreatedAt are set by the
 * caller, and patient lists are expected newest CreatedAt first.
 */
using System;

namespace CoreData
{
    public class PatientInfo
    {
        public int Id { get; set; }
        public Guid Uuid { get; set; }
        public string Name { get; set; }
        public int Sex { get; set; }
        public string Birthday { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
