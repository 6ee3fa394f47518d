/*
 * Keeps patients, treatment cases, per-tooth details, tooth-system links, favorites, cloud storage
 * links, external case records and key/value settings in one local SQLite file. A lazily created
 * singleton holds only the file path, which Init sets before it creates the file and every table.
 * Each data method opens its own connection from that path, runs one statement and closes it, so
 * no connection or transaction is shared between calls. The tables have no foreign keys: rows are
 * linked only by the integer ids that callers pass, and deleting a row never removes the rows that
 * depend on it. Some methods catch and log errors and return a fallback value, while the rest let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using CoreData;


namespace launcher
{
    /// <summary>
    /// Process-wide singleton reached only through Instance. The only state it carries is DbPath,
    /// so calls made at the same time from different threads each get their own SQLite connection
    /// and share nothing but the file.
    /// </summary>
    public class DBManager
    {
        /// <summary>
        /// volatile makes sure that a thread which sees a non-null reference also sees a fully
        /// constructed object, which the unlocked first check in Instance depends on.
        /// </summary>
        private static volatile DBManager instance;
        /// <summary>
        /// Lock object used only while the first instance is being created.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Private, so Instance is the only way to obtain an object and at most one exists per
        /// process.
        /// </summary>
        private DBManager()
        {
        }

        /// <summary>
        /// Creates the instance on first access and does not call Init, so DbPath stays null until
        /// some caller runs Init.
        /// </summary>
        public static DBManager Instance {
            get {
                // The first check is made without the lock, so reads after creation cost no
                // locking.
                if (instance == null) 
                {
                    lock (syncRoot) 
                    {
                        // Second check inside the lock: two threads can both pass the outer check,
                        // and without this one each would construct its own object and one of them
                        // would be lost.
                        if (instance == null)
                            instance = new DBManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// ID is the AUTOINCREMENT key that AddPatient returns and that the id-based lookups use.
        /// Uuid holds Guid text and has no unique constraint. CREATE TABLE IF NOT EXISTS leaves an
        /// existing table untouched, so editing these column lists does not change a database file
        /// that already has the table.
        /// </summary>
        private string createPatientTableQuery = "CREATE TABLE IF NOT EXISTS [Patient] ("
                                                + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                                                + "[Uuid] NVARCHAR(50)  NULL,"
                                                + "[Name] NVARCHAR(100)  NULL,"
                                                + "[Sex] int  NULL,"
                                                + "[Birthday] NVARCHAR  NULL,"
                                                + "[IsAdult] int NULL,"
                                                + "[PhoneNumber] NVARCHAR(100)  NULL,"
                                                + "[Address] NVARCHAR(100)  NULL,"
                                                + "[Email] NVARCHAR(100)  NULL,"
                                                + "[Note] VARCHAR(1024)  NULL,"
                                                + "[CreatedAt] datetime NULL"
                                                + ")";

        /// <summary>
        /// Rows are looked up by Name, which has no unique constraint. UpdateSetting keeps a single
        /// row per Name by reusing the existing row's ID.
        /// </summary>
        private string createSettingTableQuery = "CREATE TABLE IF NOT EXISTS [Setting] ("
                                               + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                                               + "[Name] NVARCHAR(100)  NULL,"
                                               + "[Value] NVARCHAR(500)  NULL"
                                               + ")";

        /// <summary>
        /// One row per tooth of a treatment case, linked by PatientTrateCaseId to
        /// PatientTreatCase.ID. Declared types such as int(10) give the column INTEGER affinity,
        /// and SQLite does not enforce the length, so int(100) behaves exactly like int(10).
        /// </summary>
        private string createToothCaseInfoTableQuery = "CREATE TABLE IF NOT EXISTS [ToothCaseInfo] ("
                                               + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                                               + "[PatientTrateCaseId] int(10)  NULL,"
                                               + "[ToothNumber] int(100)  NULL,"
                                               + "[PreparationType] int(10)  NULL,"
                                               + "[CrowType] int(10)  NULL,"
                                               + "[PonticType] int(10)  NULL,"
                                               + "[InlayType] int(10)  NULL,"
                                               + "[HealthyType] int(10)  NULL,"
                                               + "[MaterialType] int(10)  NULL,"
                                               + "[ImplantType] int(10)  NULL,"
                                               + "[ColorType] VARCHAR(10)  NULL"
                                               + ")";

        /// <summary>
        /// Links a treatment case to a tooth-system id. Nothing prevents several rows for the same
        /// case, and GetToothSystemIdByTrateCaseInfoId reads only the first row the query yields.
        /// </summary>
        private string createToothSystemInfoTableQuery = "CREATE TABLE IF NOT EXISTS [ToothSystemInfo] ("
                           + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                           + "[PatientTrateCaseId] int(10)  NULL,"
                           + "[ToothSystemId] int(10)  NULL"
                           + ")";

        /// <summary>
        /// PatientId has INTEGER affinity, so the text that AddPatientTrateCase writes into it is
        /// stored as an integer. DignoseDate is plain text, and GetPatientTrateCase orders it
        /// through SQLite's date() function.
        /// </summary>
        private string createPatientTrateCaseInfoTableQuery = "CREATE TABLE IF NOT EXISTS [PatientTreatCase] ("
                                               + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                                               + "[Uuid] NVARCHAR(50)  NULL,"
                                               + "[PatientId] int(10)  NULL,"
                                               + "[Device] NVARCHAR(100)  NULL,"
                                               + "[DignoseDate] VARCHAR(10)  NULL,"
                                               + "[ToothNumber] VARCHAR(10)  NULL,"
                                               + "[ToothType] VARCHAR(10)  NULL,"
                                               + "[ToothColor] VARCHAR(10)  NULL,"
                                               + "[ScanbodyType] VARCHAR(10)  NULL,"
                                               + "[Manufactor] VARCHAR(10)  NULL,"
                                               + "[WorkspacePath] VARCHAR(1024)  NULL,"
                                               + "[OutputDataPath] VARCHAR(1024)  NULL,"
                                               + "[PreparationType] int(10) NULL"
                                               + ")";

        /// <summary>
        /// Stores favorites as bare case ids. There is no unique constraint, so the same case id
        /// can appear more than once.
        /// </summary>
        private string createFavoritePatientTrateCaseInfoTableQuery = "CREATE TABLE IF NOT EXISTS [FavoritePatientTreatCase] ("
                                                             + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                                                             + "[PatientTrateCaseId] int NULL"
                                                             + ")";

        /// <summary>
        /// Cloud link rows per case. Nothing limits a case to one row, and
        /// GetAzureBlobUrlByTrateCaseInfoId returns the value from the last row it reads.
        /// </summary>
        private string createCloudStorageInfoTableQuery = "CREATE TABLE IF NOT EXISTS [CloudStorageInfo] ("
                       + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                       + "[PatientTrateCaseId] int(10)  NULL,"
                       + "[AzureBlobUrl] NVARCHAR(500)  NULL"
                       + ")";

        /// <summary>
        /// There is no AUTOINCREMENT column here. The composite primary key (CaseId, PatientId) is
        /// what REPLACE in InsertOrUpadteExocadInfo uses to find the row to overwrite, so at most
        /// one row exists per pair.
        /// </summary>
        private string createExocadInfoTableQuery = "CREATE TABLE IF NOT EXISTS [ExocadInfo] ("
                                                            + "[CaseId] NVARCHAR(100) not NULL,"
                                                            + "[PatientId] NVARCHAR(100) not NULL,"
                                                            + "[PatientName] NVARCHAR(100) NULL,"
                                                            + "[IsNewCase] int NULL,"
                                                            + "[WorkspacePath] VARCHAR(1024) NULL,"
                                                            + "[Output3dsPath] VARCHAR(1024) NULL,"
                                                            + "[OutputExocadPath] VARCHAR(1024) NULL,"
                                                            + "[WorkflowType] int not NULL,"
                                                            + "[Params] VARCHAR(1024) NULL,"
                                                            + "primary key (CaseId, PatientId))";

        /// <summary>
        /// Unlike ExocadInfo, rows are keyed by an AUTOINCREMENT ID, so AddClearCaseInfo can store
        /// several rows for the same PatientId and CaseId.
        /// </summary>
        private string createClearCaseInfoTableQuery = "CREATE TABLE IF NOT EXISTS [ClearCaseInfo] ("
                                                + "[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,"
                                                + "[PatientId] NVARCHAR(100) not NULL,"
                                                + "[CaseId] NVARCHAR(100) not NULL,"
                                                + "[IsNewCase] int NULL,"
                                                + "[WorkspacePath] VARCHAR(1024) NULL,"
                                                + "[OutputPath] VARCHAR(1024) NULL,"
                                                + "[WorkflowType] int not NULL,"
                                                + "[Params] VARCHAR(1024) NULL)";

        /// <summary>
        /// Full path of the database file. Every method builds its connection string from this
        /// value, so it must be set, normally by Init, before any other call.
        /// </summary>
        public string DbPath { get; set; }

        /// <summary>
        /// Must run before the other methods. Every step is idempotent: the file is created only
        /// when it is missing and each table uses CREATE TABLE IF NOT EXISTS, so calling Init again
        /// on an existing database changes nothing.
        /// </summary>
        public void Init()
        {
            SimpleLogger.Instance.Info("DBManager Init --->");

            // The file name is fixed, so every user of this class on the machine works on the same
            // database file.
            const string dbName = "workspace2.0.db";
            // The file goes in a subfolder of the common application data folder, which is shared
            // by all users of the machine. The verbatim string's trailing backslash separates the
            // folder from the file name. Nothing here creates that subfolder.
            DbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fenlavik 3ds\" + dbName);
            // Runs only when the file is missing, so an existing database is never replaced.
            CreateDatabaseIfNotExist();

            // No CREATE statement refers to another table, so these calls can run in any order.
            // The Favorite and Setting creators return false instead of throwing, and Init ignores
            // every return value. An exception from any other creator stops Init and leaves the
            // tables after it uncreated.
            CreatePatientTableIfNotExist();
            CreatePatientCaseTableIfNotExist();
            CreateToothCaseInfoTableIfNotExist();
            CreateToothSystemInfoTableIfNotExist();
            CreateFavoritePatientCaseTableIfNotExist();
            CreateCloudStorageInfoTableIfNotExist();
            CreateExocadInfoTableIfNotExist();
            CreateClearCaseInfoTableIfNotExist();
            CreateSettingTableIfNotExist();


            SimpleLogger.Instance.Info("DBManager Init <---");
        }

        /// <summary>
        /// Checks only that the file exists; existing content is not validated. A failure to create
        /// the file surfaces as an exception, so the result is always true.
        /// </summary>
        public bool CreateDatabaseIfNotExist()
        {
            if (!File.Exists(DbPath))
            {
                SQLiteConnection.CreateFile(DbPath);
            }
            return true;
        }

        /// <summary>
        /// Like the other table creators, this throws on failure instead of returning false, so the
        /// true result carries no information.
        /// </summary>
        public bool CreateExocadInfoTableIfNotExist()
        {
            // Each call gets a fresh connection. The using blocks dispose the command and the
            // connection even when ExecuteNonQuery throws, so the explicit Close below is reached
            // only on success.
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createExocadInfoTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }
        /// <summary>
        /// Upsert keyed on (CaseId, PatientId). SQLite's REPLACE deletes the row that conflicts on
        /// the primary key and inserts a new one, so every column is rewritten. A property left
        /// null in exocadInfo becomes NULL rather than keeping the old value.
        /// </summary>
        public int InsertOrUpadteExocadInfo(ExocadInfo exocadInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();

                    cmd.CommandText = "REPLACE INTO ExocadInfo (CaseId, PatientId, PatientName, IsNewCase, WorkspacePath, Output3dsPath, OutputExocadPath, WorkflowType, Params) " +
                        "Values " +
                        "(@CaseId, @PatientId, @PatientName, @IsNewCase, @WorkspacePath, @Output3dsPath, @OutputExocadPath, @WorkflowType, @Params)";

                    // CaseId and PatientId form the key and are declared NOT NULL. A null value in
                    // either makes ExecuteNonQuery throw a constraint error, and nothing here
                    // catches it.
                    cmd.Parameters.Add(new SQLiteParameter("@CaseId", exocadInfo.case_id));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientId", exocadInfo.patient_id));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientName", exocadInfo.patient_name));
                    cmd.Parameters.Add(new SQLiteParameter("@IsNewCase", exocadInfo.is_new_case));
                    cmd.Parameters.Add(new SQLiteParameter("@WorkspacePath", exocadInfo.work_space_folder));
                    cmd.Parameters.Add(new SQLiteParameter("@Output3dsPath", exocadInfo.output_folder_3ds));
                    cmd.Parameters.Add(new SQLiteParameter("@OutputExocadPath", exocadInfo.output_path_exocad));
                    // WorkflowType is also NOT NULL, so a null work_flow_type fails the statement
                    // in the same way.
                    cmd.Parameters.Add(new SQLiteParameter("@WorkflowType", exocadInfo.work_flow_type));
                    cmd.Parameters.Add(new SQLiteParameter("@Params", exocadInfo.full_parma_string));

                    cmd.ExecuteNonQuery();

                    Console.WriteLine();
                    // LastInsertRowId belongs to this connection, so it must be read here, after
                    // the statement and before Close. This table has no INTEGER PRIMARY KEY, so
                    // the value is the hidden rowid. Because REPLACE inserts a fresh row, it may
                    // differ from the rowid the pair had before.
                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    // The cast keeps only the low 32 bits of the long, so a rowid above
                    // Int32.MaxValue would wrap to a different number. The other int-returning
                    // adders behave the same way.
                    return (int)lastId;
                }
            }
        }

        /// <summary>
        /// Returns every row that matches both keys. The composite primary key limits this to zero
        /// or one row, but the result is still a list.
        /// </summary>
        public List<ExocadInfo> GetExocadInfo(string caseId, string patientId)
        {
            var exocadInfoList = new List<ExocadInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "Select * FROM ExocadInfo WHERE CaseId=@CaseId and PatientId=@PatientId";
                    // Null arguments become empty strings, so a null caseId matches only rows
                    // whose CaseId is literally empty and never raises an error.
                    cmd.Parameters.Add(new SQLiteParameter("@CaseId", caseId ?? string.Empty));
                    cmd.Parameters.Add(new SQLiteParameter("@PatientId", patientId ?? string.Empty));
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The string columns are cast directly, so a NULL in PatientName,
                            // WorkspacePath, Output3dsPath, OutputExocadPath or Params makes the
                            // cast throw, and the exception leaves the method. IsNewCase and
                            // WorkflowType go through ToString, which turns a NULL into an empty
                            // string and a stored integer 1 into "1".
                            exocadInfoList.Add(new ExocadInfo()
                            {

                                case_id = (string)reader["CaseId"],
                                patient_id = (string)reader["PatientId"],
                                patient_name = (string)reader["PatientName"],
                                is_new_case = reader["IsNewCase"].ToString(),
                                work_space_folder= (string)reader["WorkspacePath"],
                                output_folder_3ds= (string)reader["Output3dsPath"],
                                output_path_exocad= (string)reader["OutputExocadPath"],
                                work_flow_type=reader["WorkflowType"].ToString(),
                                full_parma_string= (string)reader["Params"]
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return exocadInfoList;
        }

        #region ClearCaseInfo

        /// <summary>
        /// Throws on failure like the other unguarded creators, so the true result carries no
        /// information.
        /// </summary>
        public bool CreateClearCaseInfoTableIfNotExist()
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createClearCaseInfoTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Always inserts a new row, even for a PatientId and CaseId pair that already exists. It
        /// returns the new AUTOINCREMENT ID, cast to int like the other adders.
        /// </summary>
        public int AddClearCaseInfo(ClearCaseInfo clearCaseInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();

                    cmd.CommandText = "INSERT INTO ClearCaseInfo (PatientId, CaseId, IsNewCase, WorkspacePath, OutputPath, WorkflowType, Params) " +
                        "Values " +
                        "(@PatientId, @CaseId, @IsNewCase, @WorkspacePath, @OutputPath, @WorkflowType, @Params)";

                    cmd.Parameters.Add(new SQLiteParameter("@PatientId", clearCaseInfo.patient_id));
                    cmd.Parameters.Add(new SQLiteParameter("@CaseId", clearCaseInfo.case_id));
                    cmd.Parameters.Add(new SQLiteParameter("@IsNewCase", clearCaseInfo.is_new_case));
                    cmd.Parameters.Add(new SQLiteParameter("@WorkspacePath", clearCaseInfo.work_space_folder));
                    // The OutputPath column is filled from output_folder_3ds.
                    cmd.Parameters.Add(new SQLiteParameter("@OutputPath", clearCaseInfo.output_folder_3ds));
                    cmd.Parameters.Add(new SQLiteParameter("@WorkflowType", clearCaseInfo.work_flow_type));
                    cmd.Parameters.Add(new SQLiteParameter("@Params", clearCaseInfo.full_parma_string));

                    cmd.ExecuteNonQuery();

                    // Read on the same connection right after the insert, because the value is per
                    // connection and is gone once the connection is closed.
                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    return (int)lastId;
                }
            }
        }

        #endregion

        #region FavoritePatientTrateCase

        /// <summary>
        /// Unlike most creators, errors are caught, logged at Info level and reported as false.
        /// </summary>
        public bool CreateFavoritePatientCaseTableIfNotExist()
        {
            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = createFavoritePatientTrateCaseInfoTableQuery;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                SimpleLogger.Instance.Info(String.Format("CreateFavoritePatientCaseTableIfNotExist: {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Returns case ids in the order SQLite yields them, and duplicates appear as often as they
        /// are stored. On any error it logs and returns the ids read before the failure, so a
        /// partial list cannot be told apart from a complete one.
        /// </summary>
        public List<int> GetAllFavoritePatientTrateCase()
        {
            var favoriteCaseIdList = new List<int>();

            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = "Select * FROM FavoritePatientTreatCase";
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Convert.ToInt32 accepts whichever boxed integer type the
                                // provider returns. A NULL value makes it throw, which lands in
                                // the catch below.
                                favoriteCaseIdList.Add(Convert.ToInt32(reader["PatientTrateCaseId"]));
                            }
                        }

                        conn.Close();
                    }
                }

                return favoriteCaseIdList;
            }
            catch (Exception e)
            {
                SimpleLogger.Instance.Info(String.Format("GetAllFavoritePatientTrateCase: {0}", e));
            }

            return favoriteCaseIdList;
        }

        /// <summary>
        /// Inserts without checking for an existing row, so calling it twice with the same id
        /// stores the case twice. Returns the new row ID, or -1 if anything throws; the error is
        /// logged.
        /// </summary>
        public int AddFavoritePatientTreatCase(int caseId)
        {

            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();

                        cmd.CommandText = "INSERT INTO FavoritePatientTreatCase (PatientTrateCaseId) " +
                            "Values (@PatientTrateCaseId)";
                        cmd.Parameters.Add(new SQLiteParameter("@PatientTrateCaseId", caseId));

                        cmd.ExecuteNonQuery();

                        var lastId = conn.LastInsertRowId;
                        conn.Close();

                        return (int)lastId;
                    }
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Instance.Info(String.Format("AddFavoritePatientTreatCase: {0}", e));
            }

            return -1;
        }

        /// <summary>
        /// Removes every favorite row for the id, duplicates included. Errors are logged and not
        /// rethrown, so a missing table or a locked file fails silently.
        /// </summary>
        public void DeleteFavoritePatientTreatCase(int caseId)
        {
            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        // The id is formatted as quoted text, so 12 becomes '12'.
                        // PatientTrateCaseId has INTEGER affinity, so SQLite converts that text to
                        // 12 before comparing, and the row still matches.
                        cmd.CommandText = String.Format("DELETE FROM FavoritePatientTreatCase WHERE PatientTrateCaseId='{0}'", caseId);
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }

            }
            catch (Exception e)
            {
                SimpleLogger.Instance.Info(String.Format("DeleteFavoritePatientTreatCase: {0}", e));
            }
        }

        /// <summary>
        /// Returns true as soon as the query yields any row. There is no catch here, so unlike the
        /// other favorite methods its errors propagate to the caller.
        /// </summary>
        public bool IsTrateCaseFavorited(int patientTrateCaseId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Select * FROM FavoritePatientTreatCase WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Returning inside the using blocks skips the Close call, but
                            // disposing the connection at the end of its using block still closes
                            // it.
                            return true;
                        }
                    }
                    conn.Close();
                }

                return false;
            }
        }

        #endregion

        #region Patient

        /// <summary>
        /// Throws on failure, so the true result carries no information.
        /// </summary>
        public bool CreatePatientTableIfNotExist()
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createPatientTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Newest first by CreatedAt. There is no catch, so one row that fails to convert aborts
        /// the whole list.
        /// </summary>
        public List<PatientInfo> GetAllPatient()
        {
            var patientInfoList = new List<PatientInfo>();
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "Select * FROM Patient ORDER BY CreatedAt DESC";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every listed column must be non-NULL and Uuid must parse as a Guid,
                            // otherwise a cast, Convert or Guid.Parse throws. AddPatient stores
                            // null string properties as NULL, so one patient added with a null
                            // Note makes this method throw for the whole table.
                            patientInfoList.Add(new PatientInfo()
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Uuid = Guid.Parse((string)reader["Uuid"]),
                                Birthday = (string)reader["Birthday"],
                                Name = (string)reader["Name"],
                                Sex = Convert.ToInt32(reader["Sex"]),
                                Note = (string)reader["Note"],
                                Email = (string)reader["Email"],
                                Address = (string)reader["Address"],
                                PhoneNumber = (string)reader["PhoneNumber"],
                                CreatedAt = (DateTime)reader["CreatedAt"]
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return patientInfoList;
        }

        /// <summary>
        /// Returns the patient with that ID, or null when no row matches or when reading fails.
        /// Failures are logged at Error level and not rethrown.
        /// </summary>
        public PatientInfo GetPatientById(int patientId)
        {
            try
            {
                var patientInfoList = new List<PatientInfo>();

                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        // Id here and ID in the schema name the same column, because SQLite
                        // identifiers are case-insensitive. The quoted text '7' is converted to
                        // the integer 7 before being compared with the primary key.
                        cmd.CommandText = String.Format("Select * FROM Patient WHERE Id='{0}'", patientId);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                patientInfoList.Add(new PatientInfo()
                                {

                                    Id = Convert.ToInt32(reader["Id"]),
                                    Uuid = Guid.Parse((string)reader["Uuid"]),
                                    Birthday = (string)reader["Birthday"],
                                    Name = (string)reader["Name"],
                                    Sex = Convert.ToInt32(reader["Sex"]),
                                    Note = (string)reader["Note"],
                                    Email = (string)reader["Email"],
                                    Address = (string)reader["Address"],
                                    PhoneNumber = (string)reader["PhoneNumber"],
                                    CreatedAt = (DateTime)reader["CreatedAt"]
                                });
                            }
                        }
                        conn.Close();
                    }
                }

                // Zero rows gives null. The primary key rules out more than one row, but the check
                // would also give null in that case.
                if (patientInfoList.Count != 1)
                {
                    return null;
                }
                else
                {
                    return patientInfoList[0];
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Instance.Error(string.Format("[ERROR] GetPatientById exception, {0}", e));
                return null;
            }
        }


        /// <summary>
        /// Uuid has no unique constraint, so two patients sharing a Uuid also yield null, the same
        /// as no match. There is no catch, so read errors propagate to the caller.
        /// </summary>
        public PatientInfo GetPatientByUuid(string uuid)
        {
            var patientInfoList = new List<PatientInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "Select * FROM Patient WHERE Uuid=@Uuid";
                    // A null uuid is searched as the empty string, which matches no row that
                    // AddPatient writes, because Guid text is never empty.
                    cmd.Parameters.Add(new SQLiteParameter("@Uuid", uuid ?? string.Empty));
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            patientInfoList.Add(new PatientInfo()
                            {

                                Id = Convert.ToInt32(reader["Id"]),
                                Uuid = Guid.Parse((string)reader["Uuid"]),
                                Birthday = (string)reader["Birthday"],
                                Name = (string)reader["Name"],
                                Sex = Convert.ToInt32(reader["Sex"]),
                                Note = (string)reader["Note"],
                                Email = (string)reader["Email"],
                                Address = (string)reader["Address"],
                                PhoneNumber = (string)reader["PhoneNumber"],
                                CreatedAt = (DateTime)reader["CreatedAt"]
                            });
                        }
                    }
                    conn.Close();
                }
            }

            if (patientInfoList.Count != 1)
            {
                return null;
            }
            else
            {
                return patientInfoList[0];
            }
        }

        /// <summary>
        /// Always inserts a new row and returns its AUTOINCREMENT ID cast to int. Null string
        /// properties are stored as NULL, which the readers in this region cannot convert back.
        /// </summary>
        public int AddPatient(PatientInfo patientInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();

                    cmd.CommandText = "INSERT INTO Patient (Uuid, Name, Sex, Birthday, Note, Email, Address, PhoneNumber, CreatedAt) " +
                        "Values " +
                        "(@Uuid, @Name, @Sex, @Birthday, @Note, @Email, @Address, @PhoneNumber, @CreatedAt)";

                    // Guid.ToString() gives the 36-character hyphenated form (32 hex digits plus 4
                    // hyphens). It fits NVARCHAR(50) and is the form Guid.Parse reads back.
                    cmd.Parameters.Add(new SQLiteParameter("@Uuid", patientInfo.Uuid.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@Name", patientInfo.Name));
                    cmd.Parameters.Add(new SQLiteParameter("@Sex", patientInfo.Sex));
                    cmd.Parameters.Add(new SQLiteParameter("@Birthday", patientInfo.Birthday));
                    cmd.Parameters.Add(new SQLiteParameter("@Note", patientInfo.Note));
                    cmd.Parameters.Add(new SQLiteParameter("@Email", patientInfo.Email));
                    cmd.Parameters.Add(new SQLiteParameter("@Address", patientInfo.Address));
                    cmd.Parameters.Add(new SQLiteParameter("@PhoneNumber", patientInfo.PhoneNumber));
                    // The caller supplies CreatedAt; the database does not set it. GetAllPatient
                    // sorts on this value.
                    cmd.Parameters.Add(new SQLiteParameter("@CreatedAt", patientInfo.CreatedAt));

                    cmd.ExecuteNonQuery();

                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    return (int)lastId;
                }
            }
        }

        /// <summary>
        /// Overwrites every listed column of the row whose id equals patientInfo.Id and leaves Uuid
        /// unchanged. An Id with no matching row updates nothing and raises no error. CreatedAt is
        /// overwritten too, so passing a new value moves the patient within GetAllPatient's order.
        /// </summary>
        public void EditPatient(PatientInfo patientInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();

                    cmd.CommandText = "UPDATE Patient " +
                        "SET Name = @Name," +
                        " Sex = @Sex, " +
                        " Birthday=@Birthday, " +
                        " Note=@Note, " +
                        " Email=@Email, " +
                        " Address=@Address, " +
                        " PhoneNumber=@PhoneNumber, CreatedAt=@CreatedAt " +
                        " WHERE id = @id";

                    cmd.Parameters.Add(new SQLiteParameter("@id", patientInfo.Id));
                    cmd.Parameters.Add(new SQLiteParameter("@Name", patientInfo.Name));
                    cmd.Parameters.Add(new SQLiteParameter("@Sex", patientInfo.Sex));
                    cmd.Parameters.Add(new SQLiteParameter("@Birthday", patientInfo.Birthday));
                    cmd.Parameters.Add(new SQLiteParameter("@Note", patientInfo.Note));
                    cmd.Parameters.Add(new SQLiteParameter("@Email", patientInfo.Email));
                    cmd.Parameters.Add(new SQLiteParameter("@Address", patientInfo.Address));
                    cmd.Parameters.Add(new SQLiteParameter("@PhoneNumber", patientInfo.PhoneNumber));
                    cmd.Parameters.Add(new SQLiteParameter("@CreatedAt", patientInfo.CreatedAt));
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Removes only the Patient row. Its cases, and the tooth, tooth-system, favorite and cloud
        /// rows tied to those cases, stay in place unless the caller deletes them through their own
        /// methods, such as DeletePatientTrateCaseByPatientId.
        /// </summary>
        public void DeletePatient(PatientInfo patientInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("DELETE FROM Patient WHERE Id='{0}'", patientInfo.Id);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Same delete as the overload above, taking the id directly; related rows are left in
        /// place here too.
        /// </summary>
        public void DeletePatient(int patientId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("DELETE FROM Patient WHERE Id='{0}'", patientId);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }

        #endregion

        #region Setting
        /// <summary>
        /// Errors are reported only as false, with nothing logged.
        /// </summary>
        public bool CreateSettingTableIfNotExist()
        {
            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = createSettingTableQuery;
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Upserts by Name. If a row with that Name exists, the subquery returns its ID and the
        /// replace keeps that ID. If none exists, the subquery gives NULL and AUTOINCREMENT assigns
        /// a new ID. Errors, including a missing Setting table before Init, are swallowed.
        /// </summary>
        public void UpdateSetting(string key, string value)
        {
            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = "insert or replace into Setting(ID, Name, Value) "
                                        + "values("
                                        + "(select ID from Setting where Name = @Name),"
                                        + "@Name,"
                                        + "@Value)";
                        // A null key is written and matched as the empty string, so
                        // UpdateSetting(null, x) and ReadSetting(null) share one row.
                        cmd.Parameters.Add(new SQLiteParameter("@Name", key ?? string.Empty));
                        cmd.Parameters.Add(new SQLiteParameter("@Value", value ?? string.Empty));
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }
            catch (Exception)
            {
                // The insert-or-replace is a single statement, so a failed write leaves the
                // previous value in place, and the caller gets no sign of the failure.
                return;
            }
        }

        /// <summary>
        /// Returns the value of the first matching row. If there is no row, or any error occurs,
        /// including a missing table before Init or a NULL Value, it returns defaultValue.
        /// </summary>
        public string ReadSetting(string key, string defaultValue = null)
        {
            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = "Select * FROM Setting WHERE Name=@Name";
                        // Null maps to the empty string here as well, matching what UpdateSetting
                        // stores for a null key.
                        cmd.Parameters.Add(new SQLiteParameter("@Name", key ?? string.Empty));
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                return (string)reader["Value"];
                            }
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }

            return defaultValue;
        }
        #endregion

        #region ToothCaseInfo

        /// <summary>
        /// Throws on failure, so the true result carries no information.
        /// </summary>
        public bool CreateToothCaseInfoTableIfNotExist()
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createToothCaseInfoTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Filters on the row ID, not on the treatment case, so the list holds at most one item
        /// because ID is the primary key. There is no catch, so conversion errors propagate.
        /// </summary>
        public List<ToothCaseInfo> GetToothCasesById(int toothCaseInfoId)
        {
            var toothCaseInfoList = new List<ToothCaseInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Select * FROM ToothCaseInfo WHERE Id='{0}'", toothCaseInfoId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every integer column must be non-NULL or Convert.ToInt32 throws.
                            // AddToothCaseInfo stores a null ColorType as the empty string, so the
                            // string cast succeeds for rows it wrote.
                            toothCaseInfoList.Add(new ToothCaseInfo()
                            {

                                Id = Convert.ToInt32(reader["Id"]),
                                PatientTrateCaseId = Convert.ToInt32(reader["PatientTrateCaseId"]),
                                ToothNumber = Convert.ToInt32(reader["ToothNumber"]),
                                PreparationType = Convert.ToInt32(reader["PreparationType"]),
                                CrowType = Convert.ToInt32(reader["CrowType"]),
                                PonticType = Convert.ToInt32(reader["PonticType"]),
                                InlayType = Convert.ToInt32(reader["InlayType"]),
                                HealthyType = Convert.ToInt32(reader["HealthyType"]),
                                MaterialType = Convert.ToInt32(reader["MaterialType"]),
                                ImplantType = Convert.ToInt32(reader["ImplantType"]),
                                ColorType = (string)reader["ColorType"]
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return toothCaseInfoList;
        }
        /// <summary>
        /// Same mapping filtered by treatment case. Errors are logged at Error level, and the rows
        /// read before the failure are returned.
        /// </summary>
        public List<ToothCaseInfo> GetToothCasesByTreatCaseId(int patientTrateCaseId)
        {
            var toothCaseInfoList = new List<ToothCaseInfo>();

            try
            {
                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = String.Format("Select * FROM ToothCaseInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                toothCaseInfoList.Add(new ToothCaseInfo()
                                {

                                    Id = Convert.ToInt32(reader["Id"]),
                                    PatientTrateCaseId = Convert.ToInt32(reader["PatientTrateCaseId"]),
                                    ToothNumber = Convert.ToInt32(reader["ToothNumber"]),
                                    PreparationType = Convert.ToInt32(reader["PreparationType"]),
                                    CrowType = Convert.ToInt32(reader["CrowType"]),
                                    PonticType = Convert.ToInt32(reader["PonticType"]),
                                    InlayType = Convert.ToInt32(reader["InlayType"]),
                                    HealthyType = Convert.ToInt32(reader["HealthyType"]),
                                    MaterialType = Convert.ToInt32(reader["MaterialType"]),
                                    ImplantType = Convert.ToInt32(reader["ImplantType"]),
                                    ColorType = (string)reader["ColorType"]
                                });
                            }
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Instance.Error(string.Format("[ERROR] GetToothCasesByTreatCaseId exception, {0}", e));
            }

            return toothCaseInfoList;
        }


        /// <summary>
        /// Returns the ToothNumber values, not row IDs, of the case. Rows for teeth 11 and 21 give
        /// [11, 21] in the order SQLite yields them. There is no catch here.
        /// </summary>
        public List<int> GetToothIdsByTreatCaseId(int patientTrateCaseId)
        {
            var toothNumberList = new List<int>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Select ToothNumber FROM ToothCaseInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            toothNumberList.Add(Convert.ToInt32(reader["ToothNumber"]));
                        }
                    }
                    conn.Close();
                }
            }

            return toothNumberList;
        }

        /// <summary>
        /// Deletes every tooth row of the case; the PatientTreatCase row itself remains.
        /// </summary>
        public void DeleteToothsByTreatCaseId(int patientTrateCaseId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Delete FROM ToothCaseInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }

        public int AddToothCaseInfo(ToothCaseInfo toothCaseInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "INSERT INTO ToothCaseInfo (PatientTrateCaseId, ToothNumber, PreparationType, CrowType, PonticType, InlayType, HealthyType, MaterialType, ImplantType, ColorType) Values (" +
                        String.Format("{0}, ", toothCaseInfo.PatientTrateCaseId) +
                        String.Format("{0}, ", toothCaseInfo.ToothNumber) +
                        String.Format("{0}, ", toothCaseInfo.PreparationType) +
                        String.Format("{0}, ", toothCaseInfo.CrowType) +
                        String.Format("{0}, ", toothCaseInfo.PonticType) +
                        String.Format("{0}, ", toothCaseInfo.InlayType) +
                        String.Format("{0}, ", toothCaseInfo.HealthyType) +
                        String.Format("{0}, ", toothCaseInfo.MaterialType) +
                        String.Format("{0}, ", toothCaseInfo.ImplantType) +
                        "@ColorType " +
                        ")";
                    // A null ColorType is stored as the empty string, which keeps the string casts
                    // in the readers from throwing for this row.
                    cmd.Parameters.Add(new SQLiteParameter("@ColorType", toothCaseInfo.ColorType ?? string.Empty));
                    cmd.ExecuteNonQuery();
                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    return (int)lastId;
                }
            }
        }


        /// <summary>
        /// Rewrites every column of the row whose ID equals toothCaseInfo.Id, including its case
        /// link. The quoted numbers, such as '3', are converted back to integers by the columns'
        /// INTEGER affinity. An ID with no row changes nothing.
        /// </summary>
        public void EditToothCaseInfo(ToothCaseInfo toothCaseInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "UPDATE ToothCaseInfo SET " +
                        String.Format("PatientTrateCaseId='{0}', ", toothCaseInfo.PatientTrateCaseId) +
                        String.Format("ToothNumber='{0}', ", toothCaseInfo.ToothNumber) +
                        String.Format("PreparationType='{0}', ", toothCaseInfo.PreparationType) +
                        String.Format("CrowType='{0}', ", toothCaseInfo.CrowType) +
                        String.Format("PonticType='{0}', ", toothCaseInfo.PonticType) +
                        String.Format("InlayType='{0}', ", toothCaseInfo.InlayType) +
                        String.Format("HealthyType='{0}', ", toothCaseInfo.HealthyType) +
                        String.Format("MaterialType='{0}', ", toothCaseInfo.MaterialType) +
                        String.Format("ImplantType='{0}', ", toothCaseInfo.ImplantType) +
                        "ColorType=@ColorType " +
                        String.Format("Where id='{0}'", toothCaseInfo.Id);
                    // Same null-to-empty rule as AddToothCaseInfo, so edited rows stay readable.
                    cmd.Parameters.Add(new SQLiteParameter("@ColorType", toothCaseInfo.ColorType ?? string.Empty));
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }
        #endregion


        #region ToothSystemInfo

        /// <summary>
        /// Throws on failure, so the true result carries no information.
        /// </summary>
        public bool CreateToothSystemInfoTableIfNotExist()
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createToothSystemInfoTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns every link of the case, in the order SQLite yields them. There is no catch, and
        /// a NULL in any of the three columns makes Convert.ToInt32 throw.
        /// </summary>
        public List<CoreData.ToothSystemInfo> GetToothSystemInfoByTrateCaseInfoId(int patientTrateCaseId)
        {
            var toothSystemInfoList = new List<CoreData.ToothSystemInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = string.Format("Select * FROM ToothSystemInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            toothSystemInfoList.Add(new CoreData.ToothSystemInfo()
                            {

                                Id = Convert.ToInt32(reader["Id"]),
                                PatientTrateCaseId = Convert.ToInt32(reader["PatientTrateCaseId"]),
                                ToothSystemId = Convert.ToInt32(reader["ToothSystemId"])
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return toothSystemInfoList;
        }

        /// <summary>
        /// Returns the ToothSystemId of the first row yielded, or -1 when the case has no row.
        /// Without ORDER BY, SQLite decides which row comes first when there are several.
        /// </summary>
        public int GetToothSystemIdByTrateCaseInfoId(int patientTrateCaseId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = string.Format("Select * FROM ToothSystemInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            return Convert.ToInt32(reader["ToothSystemId"]);
                        }
                    }
                    conn.Close();
                }
            }

            return -1;
        }



        /// <summary>
        /// Removes every tooth-system link of the case in one statement.
        /// </summary>
        public void DeleteToothSystemInfoByTrateCaseInfoId(int patientTrateCaseId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Delete FROM ToothSystemInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Both integers are formatted into the SQL, so case 7 and system 3 give "Values (7, 3 )".
        /// Adding does not replace an existing link, so a second call leaves two rows for
        /// GetToothSystemIdByTrateCaseInfoId to choose between.
        /// </summary>
        public int AddToothSystemInfo(CoreData.ToothSystemInfo toothSystemInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "INSERT INTO ToothSystemInfo (PatientTrateCaseId, ToothSystemId) Values (" +
                        String.Format("{0}, ", toothSystemInfo.PatientTrateCaseId) +
                        String.Format("{0} ", toothSystemInfo.ToothSystemId) +
                        ")";

                    cmd.ExecuteNonQuery();

                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    return (int)lastId;
                }
            }
        }
        #endregion

        #region PatientTreatCaseInfo

        /// <summary>
        /// Throws on failure, so the true result carries no information.
        /// </summary>
        public bool CreatePatientCaseTableIfNotExist()
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createPatientTrateCaseInfoTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the new row ID as Int64, without the int cast the other adders use. Only the
        /// seven listed columns are written, and the other PatientTreatCase columns stay NULL.
        /// </summary>
        public Int64 AddPatientTrateCase(PatientTreatCaseInfo patientTrateCaseInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();

                    cmd.CommandText = "INSERT INTO PatientTreatCase " +
                        "(Uuid, PatientId, Device, DignoseDate, WorkspacePath, OutputDataPath, PreparationType) " +
                        "Values " +
                        "(@Uuid, @PatientId, @Device, @DignoseDate, @WorkspacePath, @OutputDataPath, @PreparationType)";
                    cmd.Parameters.Add(new SQLiteParameter("@Uuid", patientTrateCaseInfo.Uuid.ToString()));
                    // PatientId is passed as text, such as "12", and INTEGER affinity stores it as
                    // 12. The quoted comparisons in GetPatientTrateCase and
                    // DeletePatientTrateCaseByPatientId therefore match it.
                    cmd.Parameters.Add(new SQLiteParameter("@PatientId", patientTrateCaseInfo.PatientId.ToString()));
                    cmd.Parameters.Add(new SQLiteParameter("@Device", patientTrateCaseInfo.Device));
                    // Stored exactly as given. GetPatientTrateCase sorts through date(), which
                    // parses text such as YYYY-MM-DD, the ten characters VARCHAR(10) suggests,
                    // though SQLite does not enforce that length.
                    cmd.Parameters.Add(new SQLiteParameter("@DignoseDate", patientTrateCaseInfo.DignoseDate));
                    cmd.Parameters.Add(new SQLiteParameter("@WorkspacePath", patientTrateCaseInfo.WorkspacePath));
                    cmd.Parameters.Add(new SQLiteParameter("@OutputDataPath", patientTrateCaseInfo.OutputDataPath));
                    cmd.Parameters.Add(new SQLiteParameter("@PreparationType", patientTrateCaseInfo.PreparationType));

                    cmd.ExecuteNonQuery();

                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    return lastId;
                }
            }
        }

        /// <summary>
        /// Returns every case with no ordering and no catch, so one unreadable row aborts the whole
        /// list.
        /// </summary>
        public List<PatientTreatCaseInfo> GetAllPatientTrateCase()
        {
            var dentalCaseList = new List<PatientTreatCaseInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "Select * FROM PatientTreatCase";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The string casts throw on a NULL Device, DignoseDate, WorkspacePath
                            // or OutputDataPath. Any of those properties left null when calling
                            // AddPatientTrateCase therefore makes every case reader in this region
                            // throw on that row.
                            dentalCaseList.Add(new PatientTreatCaseInfo()
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Uuid = Guid.Parse((string)reader["Uuid"]),
                                PatientId = Convert.ToInt32(reader["PatientId"]),
                                Device = (string)reader["Device"],
                                DignoseDate = (string)reader["DignoseDate"],
                                WorkspacePath = (string)reader["WorkspacePath"],
                                OutputDataPath = (string)reader["OutputDataPath"],
                                PreparationType = Convert.ToInt32(reader["PreparationType"]),
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return dentalCaseList;
        }

        public List<PatientTreatCaseInfo> GetPatientTrateCase(int patientId)
        {
            var dentalCaseList = new List<PatientTreatCaseInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    // date() yields NULL for text SQLite cannot read as a date, and SQLite sorts
                    // NULL lowest, so in this descending order such cases come after all dated
                    // ones. Rows with equal dates have no defined order.
                    cmd.CommandText = String.Format("Select * FROM PatientTreatCase WHERE PatientId='{0}' ORDER BY date(DignoseDate) DESC", patientId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dentalCaseList.Add(new PatientTreatCaseInfo()
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Uuid = Guid.Parse((string)reader["Uuid"]),
                                PatientId = Convert.ToInt32(reader["PatientId"]),
                                Device = (string)reader["Device"],
                                DignoseDate = (string)reader["DignoseDate"],
                                WorkspacePath = (string)reader["WorkspacePath"],
                                OutputDataPath = (string)reader["OutputDataPath"],
                                PreparationType = Convert.ToInt32(reader["PreparationType"]),
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return dentalCaseList;
        }

        /// <summary>
        /// Returns the case with that ID, or null when there is none. There is no catch, so
        /// conversion errors propagate.
        /// </summary>
        public PatientTreatCaseInfo GetPatientTrateCaseById(int caseId)
        {
            var dentalCaseList = new List<PatientTreatCaseInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Select * FROM PatientTreatCase WHERE Id='{0}'", caseId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dentalCaseList.Add(new PatientTreatCaseInfo()
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Uuid = Guid.Parse((string)reader["Uuid"]),
                                PatientId = Convert.ToInt32(reader["PatientId"]),
                                Device = (string)reader["Device"],
                                DignoseDate = (string)reader["DignoseDate"],
                                WorkspacePath = (string)reader["WorkspacePath"],
                                OutputDataPath = (string)reader["OutputDataPath"],
                                PreparationType = Convert.ToInt32(reader["PreparationType"])
                            });
                        }
                    }
                    conn.Close();
                }
            }

            if (dentalCaseList.Count != 1)
            {
                return null;
            }
            else
            {
                return dentalCaseList[0];
            }
        }

        /// <summary>
        /// Uuid is not unique, so this returns a list. A null uuid is searched as the empty string.
        /// </summary>
        public List<PatientTreatCaseInfo> GetPatientTrateCaseByUuId(String uuid)
        {
            var dentalCaseList = new List<PatientTreatCaseInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "Select * FROM PatientTreatCase WHERE Uuid=@Uuid";
                    cmd.Parameters.Add(new SQLiteParameter("@Uuid", uuid ?? string.Empty));
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dentalCaseList.Add(new PatientTreatCaseInfo()
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Uuid = Guid.Parse((string)reader["Uuid"]),
                                PatientId = Convert.ToInt32(reader["PatientId"]),
                                Device = (string)reader["Device"],
                                DignoseDate = (string)reader["DignoseDate"],
                                WorkspacePath = (string)reader["WorkspacePath"],
                                OutputDataPath = (string)reader["OutputDataPath"],
                                PreparationType = Convert.ToInt32(reader["PreparationType"]),
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return dentalCaseList;
        }

        /// <summary>
        /// Removes only the case row. Its tooth, tooth-system, favorite and cloud rows remain
        /// unless they are deleted through DeleteToothsByTreatCaseId,
        /// DeleteToothSystemInfoByTrateCaseInfoId, DeleteFavoritePatientTreatCase and
        /// DeleteCloudStorageInfoByTrateCaseInfoId.
        /// </summary>
        public void DeletePatientTrateCase(int id)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("Delete FROM PatientTreatCase WHERE Id='{0}'", id);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// Removes all of a patient's cases in one statement but leaves the rows that depend on
        /// each case. A caller that needs them cleared must collect the case ids first, for example
        /// with GetPatientTrateCase.
        /// </summary>
        public void DeletePatientTrateCaseByPatientId(int patientId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = String.Format("DELETE FROM PatientTreatCase WHERE PatientId='{0}'", patientId);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }
        #endregion

        #region CloudStorageInfo
        /// <summary>
        /// Throws on failure, so the true result carries no information.
        /// </summary>
        public bool CreateCloudStorageInfoTableIfNotExist()
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = createCloudStorageInfoTableQuery;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }
        /// <summary>
        /// Returns every cloud link of the case. There is no catch, and a NULL AzureBlobUrl makes
        /// the string cast throw.
        /// </summary>
        public List<CloudStorageInfo> GetCloudStorageInfoByTrateCaseInfoId(int patientTrateCaseId)
        {
            var cloudStorageInfoList = new List<CloudStorageInfo>();

            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = string.Format("Select * FROM CloudStorageInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cloudStorageInfoList.Add(new CloudStorageInfo()
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                PatientTrateCaseId = Convert.ToInt32(reader["PatientTrateCaseId"]),
                                AzureBlobUrl = (string)reader["AzureBlobUrl"]
                            });
                        }
                    }
                    conn.Close();
                }
            }

            return cloudStorageInfoList;
        }

        /// <summary>
        /// Has three outcomes: the empty string when the case has no row, the value from the last
        /// row read when there are several, and null after an error, which is logged at Info level.
        /// Two rows holding A and then B, in read order, give B.
        /// </summary>
        public string GetAzureBlobUrlByTrateCaseInfoId(int patientTrateCaseId)
        {
            try
            {
                var azureBlobUrl = string.Empty;

                using (var conn = new SQLiteConnection("data source=" + DbPath))
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        conn.Open();
                        cmd.CommandText = string.Format("Select * FROM CloudStorageInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                azureBlobUrl = (string)reader["AzureBlobUrl"];
                            }
                        }
                        conn.Close();
                    }
                }

                return azureBlobUrl;
            }
            catch (Exception exception)
            {
                SimpleLogger.Instance.Info(string.Format("GetAzureBlobUrlByTrateCaseInfoId: {0}", exception));
                return null;
            }
        }

        /// <summary>
        /// Removes every cloud link of the case in one statement.
        /// </summary>
        public void DeleteCloudStorageInfoByTrateCaseInfoId(int patientTrateCaseId)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = string.Format("Delete FROM CloudStorageInfo WHERE PatientTrateCaseId='{0}'", patientTrateCaseId);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The case id is formatted into the SQL, and the URL goes in as a parameter, stored as the
        /// empty string when it is null so the readers' string casts succeed. Returns the new ID
        /// cast to int.
        /// </summary>
        public int AddCloudStorageInfo(CloudStorageInfo cloudStorageInfo)
        {
            using (var conn = new SQLiteConnection("data source=" + DbPath))
            {
                using (var cmd = new SQLiteCommand(conn))
                {
                    conn.Open();
                    cmd.CommandText = "INSERT INTO CloudStorageInfo (PatientTrateCaseId, AzureBlobUrl) Values (" +
                        String.Format("{0}, ", cloudStorageInfo.PatientTrateCaseId) +
                        "@AzureBlobUrl)";
                    cmd.Parameters.Add(new SQLiteParameter("@AzureBlobUrl", cloudStorageInfo.AzureBlobUrl ?? string.Empty));

                    cmd.ExecuteNonQuery();

                    var lastId = conn.LastInsertRowId;
                    conn.Close();

                    return (int)lastId;
                }
            }
        }
        #endregion

    }
}
