/*
 * Runs the database calls end to end: Init prepares the database, two patients are added, one case
 * is attached to the first, and both lists are printed. Nothing here deletes rows, so each run
 * adds to what earlier runs left.
 */
using System;
using CoreData;
using launcher;

var db = DBManager.Instance;
db.Init();
Console.WriteLine("Database: " + db.DbPath);

var ada = new PatientInfo { Uuid = Guid.NewGuid(), Name = "Ada", Sex = 1, Birthday = "1990-04-01", Note = "", Email = "ada@example.com", Address = "", PhoneNumber = "", CreatedAt = DateTime.Now };
// The returned Id is stored on ada because the case added next and the case listing below both
// look her up by it.
ada.Id = db.AddPatient(ada);
db.AddPatient(new PatientInfo { Uuid = Guid.NewGuid(), Name = "Ben", Sex = 0, Birthday = "1985-11-20", Note = "", Email = "", Address = "", PhoneNumber = "", CreatedAt = DateTime.Now.AddSeconds(1) });
db.AddPatientTrateCase(new PatientTreatCaseInfo { Uuid = Guid.NewGuid(), PatientId = ada.Id, Device = "scanner", DignoseDate = DateTime.Now.ToString("yyyy-MM-dd"), WorkspacePath = "/tmp/ws", OutputDataPath = "/tmp/out", PreparationType = 1 });

Console.WriteLine("Patients, newest first:");
foreach (var patient in db.GetAllPatient())
    Console.WriteLine($"  {patient.Id} {patient.Name} {patient.CreatedAt:yyyy-MM-dd HH:mm:ss}");

Console.WriteLine($"Cases of {ada.Name}:");
foreach (var treatCase in db.GetPatientTrateCase(ada.Id))
    Console.WriteLine($"  {treatCase.Id} {treatCase.DignoseDate} {treatCase.Device} {treatCase.WorkspacePath}");
