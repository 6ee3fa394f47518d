/*
 * Holds seven string fields for one row; the tests expect each AddClearCaseInfo call to store
 * patient_id and case_id as a new row.
 */
namespace CoreData
{
    public class ClearCaseInfo
    {
        public string patient_id { get; set; }
        public string case_id { get; set; }
        public string is_new_case { get; set; }
        public string work_space_folder { get; set; }
        public string output_folder_3ds { get; set; }
        public string work_flow_type { get; set; }
        public string full_parma_string { get; set; }
    }
}
