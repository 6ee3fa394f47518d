/*
 * Links one stored URL to a case; a case may hold several.
 */
namespace CoreData
{
    public class CloudStorageInfo
    {
        public int Id { get; set; }
        public int PatientTrateCaseId { get; set; }
        public string AzureBlobUrl { get; set; }
    }
}
