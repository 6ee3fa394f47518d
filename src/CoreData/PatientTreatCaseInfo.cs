/*
 * Holds one case of a patient, linked by PatientId. DignoseDate is a string, and lists are
 * expected latest date first, with unparsable dates last.
 */
using System;

namespace CoreData
{
    public class PatientTreatCaseInfo
    {
        public int Id { get; set; }
        public Guid Uuid { get; set; }
        public int PatientId { get; set; }
        public string Device { get; set; }
        public string DignoseDate { get; set; }
        public string WorkspacePath { get; set; }
        public string OutputDataPath { get; set; }
        public int PreparationType { get; set; }
    }
}
