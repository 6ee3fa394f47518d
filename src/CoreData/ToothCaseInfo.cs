/*
 * Holds one tooth entry of a case, linked by PatientTrateCaseId; the tests expect
 * EditToothCaseInfo to store changed fields while the others keep their values.
 */
namespace CoreData
{
    public class ToothCaseInfo
    {
        public int Id { get; set; }
        public int PatientTrateCaseId { get; set; }
        public int ToothNumber { get; set; }
        public int PreparationType { get; set; }
        public int CrowType { get; set; }
        public int PonticType { get; set; }
        public int InlayType { get; set; }
        public int HealthyType { get; set; }
        public int MaterialType { get; set; }
        public int ImplantType { get; set; }
        public string ColorType { get; set; }
    }
}
