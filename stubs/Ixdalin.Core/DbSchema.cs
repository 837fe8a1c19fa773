// Stand-in for the product's core library (Ixdalin.Core.DbSchema), which works on SQL Server. Here
// the server is a folder, given by the environment variable IXDALIN_SQLSERVER_ROOT: each instance
// ".\NAME" is a subfolder of it, and each database a file there that holds its schema version.
using System;
using System.IO;
using System.Threading;

namespace Ixdalin.Core
{
   public class DbSchema
   {
      public const int CurrentVersion = 3;
      private const int Steps = 20;
      private const int StepDelay = 100;

      private readonly string instanceFolder;
      private readonly string databaseFile;
      private Thread worker;
      private volatile int permill;
      private volatile bool finished;
      private volatile bool canceled;
      private Exception error;

      public DbSchema(string serverInstance, string databaseName, string instanceName, TextWriter log)
      {
         instanceFolder = Path.Combine(Environment.GetEnvironmentVariable("IXDALIN_SQLSERVER_ROOT") ?? ".", serverInstance.Substring(serverInstance.IndexOf('\\') + 1));
         databaseFile = Path.Combine(instanceFolder, databaseName);
      }

      public bool DatabaseExistsOrCanbeAttached()
      {
         if (!Directory.Exists(instanceFolder))
         {
            throw new InvalidOperationException("SQL Server instance not found: " + instanceFolder);
         }
         return File.Exists(databaseFile);
      }

      public void CreateLogbook() => File.WriteAllText(databaseFile, CurrentVersion.ToString());

      public bool NeedsLogbookMigration() => int.Parse(File.ReadAllText(databaseFile)) < CurrentVersion;

      public void StartLogbookMigrate()
      {
         File.Copy(databaseFile, databaseFile + ".bak", true);
         Start(() => File.WriteAllText(databaseFile, CurrentVersion.ToString()));
      }

      public void LogbookMigrateState(ref int permill, ref bool finished)
      {
         permill = this.permill;
         finished = this.finished;
      }

      public void CancelLogbookMigrate() => canceled = true;

      public void EndLogbookMigrate() => End();

      public void StartLogbookRollback() => Start(() => File.Copy(databaseFile + ".bak", databaseFile, true));

      public void LogbookRollbackState(ref int permill, ref bool finished) => LogbookMigrateState(ref permill, ref finished);

      public void EndLogbookRollback() => End();

      public void GetResourceStrings(ref string createLogbookDb, ref string migrateLogbookDb, ref string rollbackLogbookDb)
      {
         createLogbookDb = "Creating the logbook database";
         migrateLogbookDb = "Migrating the logbook database";
         rollbackLogbookDb = "Rolling back the logbook database";
      }

      /// <summary>Moves 0..1000 permill in steps on a worker thread, then does the work unless canceled.</summary>
      private void Start(Action work)
      {
         permill = 0;
         finished = canceled = false;
         error = null;
         worker = new Thread(() =>
         {
            try
            {
               for (int step = 1; step <= Steps && !canceled; step++)
               {
                  Thread.Sleep(StepDelay);
                  permill = step * 1000 / Steps;
               }
               if (!canceled)
               {
                  work();
               }
            }
            catch (Exception ex)
            {
               error = ex;
            }
            finished = true;
         });
         worker.Start();
      }

      private void End()
      {
         worker.Join();
         if (error != null)
         {
            throw error;
         }
      }
   }
}
