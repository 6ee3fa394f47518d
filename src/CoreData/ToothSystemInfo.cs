/*
 * Ties one tooth system number to a case by its id.
 */
namespace CoreData
{
    public class ToothSystemInfo
    {
        public int Id { get; set; }
        public int PatientTrateCaseId { get; set; }
        public int ToothSystemId { get; set; }
    }
}
