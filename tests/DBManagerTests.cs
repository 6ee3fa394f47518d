/*
 * Exercises DBManager against its real database file. Each test gets the shared singleton, Init
 * runs before it, and the test adds its own rows and checks them through DBManager or, for tables
 * and settings, through raw SQL in Query. Several names and keys carry fresh Guids, so rows left
 * by earlier runs don't match. Several tests delete what they added, and the last one points
 * DbPath at an unreachable file and then calls Init to restore it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using CoreData;
using launcher;
using Xunit;

// Init points every test at the one machine-wide database file, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace launcher.Tests
{
    public class DBManagerTests
    {
        /// <summary>
        /// Every test class instance gets the same singleton, so DbPath changes made in one test
        /// carry over to the next until Init runs again.
        /// </summary>
        private readonly DBManager db = DBManager.Instance;

        public DBManagerTests()
        {
            // xUnit builds a new class instance for each test, so Init runs before every test and
            // resets DbPath.
            db.Init();
        }

        /// <summary>
        /// Opens its own connection to DbPath, bypassing DBManager, so tests can inspect raw
        /// tables. Each row comes back as an object array of its column values in select order.
        /// </summary>
        private List<object[]> Query(string sql, params SQLiteParameter[] parameters)
        {
            var rows = new List<object[]>();
            using (var conn = new SQLiteConnection("data source=" + db.DbPath))
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                cmd.Parameters.AddRange(parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private PatientInfo NewPatient(DateTime createdAt)
        {
            // The Guid in Name keeps each patient distinct from those left in the shared file by
            // earlier runs.
            var patient = new PatientInfo { Uuid = Guid.NewGuid(), Name = "P " + Guid.NewGuid(), Sex = 1, Birthday = "2000-01-01", Note = "n", Email = "e", Address = "a", PhoneNumber = "1", CreatedAt = createdAt };
            patient.Id = db.AddPatient(patient);
            return patient;
        }

        private int NewCase(int patientId, string dignoseDate)
        {
            // Cast to int so the ids compare directly with the int Id values that case lists
            // return.
            return (int)db.AddPatientTrateCase(new PatientTreatCaseInfo { Uuid = Guid.NewGuid(), PatientId = patientId, Device = "d", DignoseDate = dignoseDate, WorkspacePath = "w", OutputDataPath = "o", PreparationType = 2 });
        }

        [Fact]
        public void InitCreatesTheMachineWideFileWithEveryTableAndKeepsRowsWhenCalledAgain()
        {
            // Expects the database under the machine-wide application data folder rather than
            // beside the program.
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), db.DbPath);
            // Init is tried on a new file: the existing one is moved aside and put back afterwards.
            var existing = db.DbPath + "." + Guid.NewGuid();
            File.Move(db.DbPath, existing);
            try
            {
                db.Init();
                // Each of the nine table names must appear exactly once in sqlite_master after
                // Init on a fresh file.
                foreach (var table in new[] { "Patient", "PatientTreatCase", "ToothCaseInfo", "ToothSystemInfo", "FavoritePatientTreatCase", "CloudStorageInfo", "ExocadInfo", "ClearCaseInfo", "Setting" })
                    Assert.Single(Query("SELECT name FROM sqlite_master WHERE type='table' AND name=@name", new SQLiteParameter("@name", table)));

                var patient = NewPatient(DateTime.Now);
                // A second Init on a populated file must keep the patient just added.
                db.Init();
                Assert.Equal(patient.Uuid, db.GetPatientById(patient.Id).Uuid);
            }
            finally
            {
                // Overwrite is needed because Init recreated a file at DbPath; the original file
                // replaces it.
                File.Move(existing, db.DbPath, true);
            }
        }

        [Fact]
        public void PatientsAreAddedReadEditedListedNewestFirstAndDeleted()
        {
            // A one-day gap in CreatedAt gives the newest-first order a clear expected result.
            var older = NewPatient(DateTime.Now.AddDays(-1));
            var newer = NewPatient(DateTime.Now);

            var read = db.GetPatientByUuid(older.Uuid.ToString());
            Assert.Equal(older.Id, read.Id);
            Assert.Equal(older.Name, read.Name);

            read.Name = "Edited";
            db.EditPatient(read);
            Assert.Equal("Edited", db.GetPatientById(older.Id).Name);

            var ids = db.GetAllPatient().ConvertAll(p => p.Id);
            // A smaller index for newer means the list is ordered by CreatedAt, newest first.
            Assert.True(ids.IndexOf(newer.Id) < ids.IndexOf(older.Id));

            // Both delete overloads are covered, one taking the object and one taking the id.
            db.DeletePatient(older);
            db.DeletePatient(newer.Id);
            Assert.Null(db.GetPatientById(older.Id));
            Assert.Null(db.GetPatientById(newer.Id));
            Assert.Null(db.GetPatientByUuid(newer.Uuid.ToString()));
        }

        [Fact]
        public void TreatCasesOfAPatientComeNewestDiagnosisFirstAndAreDeleted()
        {
            var patientId = NewPatient(DateTime.Now).Id;
            // Cases are added out of date order, and "n/a" cannot be read as a date; the expected
            // list at the assert is late (2025-03-01), then early (2024-01-05), then the
            // unparsable one.
            var unparsable = NewCase(patientId, "n/a");
            var early = NewCase(patientId, "2024-01-05");
            var late = NewCase(patientId, "2025-03-01");

            Assert.Equal(new[] { late, early, unparsable }, db.GetPatientTrateCase(patientId).ConvertAll(c => c.Id));
            var byId = db.GetPatientTrateCaseById(early);
            Assert.Equal("2024-01-05", byId.DignoseDate);
            Assert.Equal(patientId, byId.PatientId);
            // The Uuid lookup returns a list, and it must hold exactly the one case.
            Assert.Equal(early, Assert.Single(db.GetPatientTrateCaseByUuId(byId.Uuid.ToString())).Id);
            Assert.Contains(db.GetAllPatientTrateCase(), c => c.Id == late);

            db.DeletePatientTrateCase(early);
            Assert.Null(db.GetPatientTrateCaseById(early));
            // Removes the remaining cases by patient before the patient itself, leaving no rows
            // behind.
            db.DeletePatientTrateCaseByPatientId(patientId);
            Assert.Empty(db.GetPatientTrateCase(patientId));
            db.DeletePatient(patientId);
        }

        [Fact]
        public void TeethOfACaseAreAddedEditedReadAndDeleted()
        {
            // Patient id 0 is passed because the tooth calls only need a case id, not a real
            // patient.
            var caseId = NewCase(0, "2025-01-01");
            var tooth = new ToothCaseInfo { PatientTrateCaseId = caseId, ToothNumber = 11, PreparationType = 1, CrowType = 2, PonticType = 3, InlayType = 4, HealthyType = 5, MaterialType = 6, ImplantType = 7, ColorType = "A1" };
            tooth.Id = db.AddToothCaseInfo(tooth);
            // Only ToothNumber is set, so the other int fields are 0 and ColorType is null.
            db.AddToothCaseInfo(new ToothCaseInfo { PatientTrateCaseId = caseId, ToothNumber = 12 });

            tooth.ColorType = "B2";
            tooth.MaterialType = 9;
            db.EditToothCaseInfo(tooth);
            var read = Assert.Single(db.GetToothCasesById(tooth.Id));
            Assert.Equal("B2", read.ColorType);
            Assert.Equal(9, read.MaterialType);
            // ImplantType was not changed, so reading 7 shows the edit left the other fields as
            // they were.
            Assert.Equal(7, read.ImplantType);

            Assert.Equal(2, db.GetToothCasesByTreatCaseId(caseId).Count);
            // This lookup returns tooth numbers, not row ids: 11 and 12 in the order they were
            // added.
            Assert.Equal(new[] { 11, 12 }, db.GetToothIdsByTreatCaseId(caseId));

            db.DeleteToothsByTreatCaseId(caseId);
            Assert.Empty(db.GetToothCasesByTreatCaseId(caseId));
            db.DeletePatientTrateCase(caseId);
        }

        [Fact]
        public void ToothSystemOfACaseIsAddedReadAndDeleted()
        {
            var caseId = NewCase(0, "2025-01-01");
            db.AddToothSystemInfo(new ToothSystemInfo { PatientTrateCaseId = caseId, ToothSystemId = 42 });

            Assert.Equal(42, Assert.Single(db.GetToothSystemInfoByTrateCaseInfoId(caseId)).ToothSystemId);
            Assert.Equal(42, db.GetToothSystemIdByTrateCaseInfoId(caseId));

            db.DeleteToothSystemInfoByTrateCaseInfoId(caseId);
            // -1 is the expected value when the case has no tooth system row.
            Assert.Equal(-1, db.GetToothSystemIdByTrateCaseInfoId(caseId));
            db.DeletePatientTrateCase(caseId);
        }

        [Fact]
        public void FavouriteCasesAreAddedListedAndRemoved()
        {
            var caseId = NewCase(0, "2025-01-01");
            Assert.False(db.IsTrateCaseFavorited(caseId));

            // A positive id means the insert succeeded; the failure test below expects -1 instead.
            Assert.True(db.AddFavoritePatientTreatCase(caseId) > 0);
            Assert.True(db.IsTrateCaseFavorited(caseId));
            Assert.Contains(caseId, db.GetAllFavoritePatientTrateCase());

            db.DeleteFavoritePatientTreatCase(caseId);
            Assert.False(db.IsTrateCaseFavorited(caseId));
            db.DeletePatientTrateCase(caseId);
        }

        [Fact]
        public void CloudLinksOfACaseAreAddedReadAndDeleted()
        {
            var caseId = NewCase(0, "2025-01-01");
            // An empty string means no row exists; the failure test below expects null when the
            // database cannot be read.
            Assert.Equal(string.Empty, db.GetAzureBlobUrlByTrateCaseInfoId(caseId));

            db.AddCloudStorageInfo(new CloudStorageInfo { PatientTrateCaseId = caseId, AzureBlobUrl = "https://blob/first" });
            db.AddCloudStorageInfo(new CloudStorageInfo { PatientTrateCaseId = caseId, AzureBlobUrl = "https://blob/last" });
            Assert.Equal(2, db.GetCloudStorageInfoByTrateCaseInfoId(caseId).Count);
            // With two rows for the case, the URL added last is the one returned.
            Assert.Equal("https://blob/last", db.GetAzureBlobUrlByTrateCaseInfoId(caseId));

            db.DeleteCloudStorageInfoByTrateCaseInfoId(caseId);
            Assert.Empty(db.GetCloudStorageInfoByTrateCaseInfoId(caseId));
            Assert.Equal(string.Empty, db.GetAzureBlobUrlByTrateCaseInfoId(caseId));
            db.DeletePatientTrateCase(caseId);
        }

        [Fact]
        public void SettingsKeepOneRowPerKeyAndFallBackToTheDefault()
        {
            var key = "key " + Guid.NewGuid();
            Assert.Equal("default", db.ReadSetting(key, "default"));

            db.UpdateSetting(key, "en");
            Assert.Equal("en", db.ReadSetting(key, "default"));

            db.UpdateSetting(key, "de");
            Assert.Equal("de", db.ReadSetting(key, "default"));
            // Updating the same key twice must leave exactly one row, so the second call changes
            // that row rather than adding another.
            Assert.Single(Query("SELECT ID FROM Setting WHERE Name=@Name", new SQLiteParameter("@Name", key)));
        }

        [Fact]
        public void ExocadInfoIsUpsertedPerCaseAndPatient()
        {
            // A fresh Guid case id keeps rows from earlier runs out of these lookups.
            var caseId = Guid.NewGuid().ToString();
            var info = new ExocadInfo { case_id = caseId, patient_id = "P-1", patient_name = "Ada", is_new_case = "1", work_space_folder = "w", output_folder_3ds = "o3", output_path_exocad = "oe", work_flow_type = "2", full_parma_string = "p" };
            db.InsertOrUpadteExocadInfo(info);
            Assert.Equal("1", Assert.Single(db.GetExocadInfo(caseId, "P-1")).is_new_case);

            info.is_new_case = "0";
            info.patient_name = "Ada B";
            // The second call matches the existing row by case and patient, so one row remains,
            // with the new values.
            db.InsertOrUpadteExocadInfo(info);
            var read = Assert.Single(db.GetExocadInfo(caseId, "P-1"));
            Assert.Equal("0", read.is_new_case);
            Assert.Equal("Ada B", read.patient_name);
            // work_flow_type was sent unchanged, so it must still read "2" after the update.
            Assert.Equal("2", read.work_flow_type);

            // The same case with another patient_id matches nothing, so the match uses both keys.
            Assert.Empty(db.GetExocadInfo(caseId, "P-2"));
        }

        [Fact]
        public void ClearCaseInfoAddsARowWithTheGivenPatientAndCaseEachCall()
        {
            var caseId = "C-" + Guid.NewGuid();
            var info = new ClearCaseInfo { patient_id = "P-7", case_id = caseId, is_new_case = "1", work_space_folder = "w", output_folder_3ds = "o", work_flow_type = "3", full_parma_string = "p" };

            var first = db.AddClearCaseInfo(info);
            var second = db.AddClearCaseInfo(info);

            // Distinct ids show each call inserts a row rather than updating a row with the same
            // case.
            Assert.NotEqual(first, second);
            var rows = Query("SELECT ID, PatientId, CaseId FROM ClearCaseInfo WHERE CaseId=@CaseId ORDER BY ID", new SQLiteParameter("@CaseId", caseId));
            Assert.Equal(2, rows.Count);
            // The ID column is compared as long because SQLite returns integer columns as Int64.
            Assert.Equal(new object[] { (long)first, "P-7", caseId }, rows[0]);
        }

        [Fact]
        public void CallsThatCatchLogAndReturnTheirDocumentedValueWhileTheOthersThrow()
        {
            // The random folder does not exist, so SQLite cannot open the file and every call
            // below fails.
            db.DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "missing.db");
            try
            {
                // These five calls are expected to catch the failure and return null, empty, -1 or
                // the given default.
                Assert.Null(db.GetPatientById(1));
                Assert.Null(db.GetAzureBlobUrlByTrateCaseInfoId(1));
                Assert.Empty(db.GetToothCasesByTreatCaseId(1));
                Assert.Equal(-1, db.AddFavoritePatientTreatCase(1));
                Assert.Equal("default", db.ReadSetting("language", "default"));
                // These two are expected to let the exception escape to the caller.
                Assert.ThrowsAny<Exception>(() => db.GetPatientByUuid(Guid.NewGuid().ToString()));
                Assert.ThrowsAny<Exception>(() => db.IsTrateCaseFavorited(1));
            }
            finally
            {
                // Init resets DbPath to the real file so later tests do not inherit the broken
                // path.
                db.Init();
            }

            // Reads the same launcher.log that SimpleLogger writes beside the program, expecting
            // the error line from the failed GetPatientById call.
            Assert.Contains("[ERROR] GetPatientById exception", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "launcher.log")));
        }
    }
}
