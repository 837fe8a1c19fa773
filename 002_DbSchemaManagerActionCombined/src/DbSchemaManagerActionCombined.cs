/*
 * Runs a deferred installer custom action that brings a logbook database to the current schema.
 * When DatabaseExistsOrCanbeAttached reports false it creates the database; otherwise it migrates
 * the database if needed, showing progress and letting the user cancel. CreateSchema owns the
 * retry dialog and the final return code. CreateOrMigrateLogbook builds a fresh DbManager from the
 * CustomActionData property on each attempt and drives the migration, and on cancel or a failed
 * end step it drives the rollback, polling every CheckDelay milliseconds. It maps exceptions to
 * ERROR_INSTALL_FAILURE with a message, and a SetupProgress object sharing the installer handle is
 * reset in a finally block whenever one was created.
 */
using System;
using System.Threading;
using Error = InstallShield.Interop.Msi.Error;
using Install = InstallShield.Interop.Msi.Install;
using Record = InstallShield.Interop.Msi.Record;

namespace DbSchemaManagerActionCombined
{
   public class DbSchemaManagerActionCombined
   {
      /// <summary>
      /// Wait in milliseconds between state queries in both the migration and the rollback loops.
      /// Each wait blocks the calling thread.
      /// </summary>
      private const int CheckDelay = 500;

      /// <summary>
      /// The CustomActionData property carries the pipe-separated parameters that DbManager parses,
      /// and its full value is written to the log before use.
      /// </summary>
      private string GetCustomActionData(Install install)
      {
         string retVal = install.GetProperty("CustomActionData");

         LogMessage(install, "GetCustomActionData() - " + retVal);

         return retVal;
      }

      // This function applies the Logbook changes to the DB. This is done by creating a new DB (Logbook.new ) or migration an old one
      public int CreateSchema(int handle)
      {
         // Starts as failure, so a call outside scheduled mode skips all work and returns
         // ERROR_INSTALL_FAILURE.
         Error msiReturn = Error.ERROR_INSTALL_FAILURE;

         using (Install install = InstallShield.Interop.Msi.CustomActionHandle(handle))
         {
            try
            {
               if (install.GetMode(InstallShield.Interop.Msi.RunMode.Scheduled))
               {
                  InstallShield.Interop.Msi.Id msgButton = InstallShield.Interop.Msi.Id.Continue;
                  // Each pass retries the whole create-or-migrate step from scratch, including a
                  // new DbManager. The loop repeats only when the user presses Retry; Abort and
                  // Ignore return directly, and any other answer ends the loop with the failure
                  // code.
                  do
                  {
                     string errorMessage = string.Empty;

                     msiReturn = CreateOrMigrateLogbook(install, ref errorMessage);
                     if (msiReturn == Error.ERROR_INSTALL_FAILURE)
                     {
                        LogMessage(install, "Сreation failed");
                        using (Record record = new Record(1))
                        {
                           // Field 0 of a record is its format template, so this text becomes the
                           // message shown in the Abort/Retry/Ignore error dialog, with the detail
                           // from CreateOrMigrateLogbook on the following lines.
                           record.SetString(0, "Error in DBManager: Create or migrate Logbook failed.\n" + errorMessage);
                           msgButton = install.ProcessMessage(InstallShield.Interop.Msi.InstallMessage.musgError | InstallShield.Interop.Msi.InstallMessage.musgAbortRetryIgnore, record);
                        }

                        if (msgButton == InstallShield.Interop.Msi.Id.Abort)
                        {
                           LogMessage(install, "Сreation aborted by user");
                           return (int)Error.ERROR_INSTALL_USEREXIT;
                        }

                        // Ignore reports success, so the install goes on even though the logbook
                        // step did not complete.
                        if (msgButton == InstallShield.Interop.Msi.Id.Ignore)
                        {
                           LogMessage(install, "Сreation ignored by user");
                           return (int)Error.ERROR_SUCCESS;
                        }
                     }
                     else if(msiReturn == Error.ERROR_INSTALL_USEREXIT)
                     {
                        // A cancel during migration or rollback arrives here as user exit and
                        // returns without showing the dialog.
                        LogMessage(install, "Сreation aborted by user");
                        return (int)Error.ERROR_INSTALL_USEREXIT;
                     }
                     else if(msiReturn == Error.ERROR_SUCCESS)
                     {
                        LogMessage(install, "Creation successful");
                        return (int)Error.ERROR_SUCCESS;
                     }
                  }
                  while (msgButton == InstallShield.Interop.Msi.Id.Retry);
               }
            }
            catch (Exception ex)
            {
               // Exceptions from the mode query or the dialog land here, while errors inside
               // CreateOrMigrateLogbook are already turned into return codes there.
               LogMessage(install, @"Unknown exception occured " + ex.Message);
               msiReturn = Error.ERROR_INSTALL_FAILURE;
            }
         }

         return (int)msiReturn;
      }

      // Migrate/Create Logbook DB method
      private Error CreateOrMigrateLogbook(Install install, ref string errorMessage)
      {
         // Created only on the migration path. The finally block resets the bar only when this
         // object exists, so creating a new database or skipping an unneeded migration leaves the
         // bar untouched.
         SetupProgress progress = null;

         try
         {
            string createLogbookDescription = string.Empty;
            string progressDescription = string.Empty;
            string rollbackDescription = string.Empty;

            string customData = GetCustomActionData(install);
            DbManager dbManager = new DbManager(install, customData);
            // The three phase descriptions are fetched first because the progress object is built
            // with them.
            dbManager.GetResourceStrings(ref createLogbookDescription, ref progressDescription, ref rollbackDescription);

            bool databaseExists = dbManager.DatabaseExistsOrCanbeAttached();

            // если БД уже есть, тогда, возможно, ее нужно мигрировать на новую схему
            if (databaseExists)
            {
               // Name shown in the ActionStart messages for migration, rollback and reset.
               const string actionName = "MigrateLogbookDB";
               // Проверка необходимости миграции
               if (dbManager.NeedsLogbookMigration())
               {
                  // есть необходимость
                  progress = new SetupProgress(install, actionName, createLogbookDescription, progressDescription, rollbackDescription);
                  progress.StartProgress();

                  // A Cancel answer to the first progress message returns before migration starts,
                  // so nothing needs rolling back; the finally block still resets the bar.
                  if (progress.IsUserCanceled)
                  {
                     return Error.ERROR_INSTALL_USEREXIT;
                  }

                  // Старт миграции (запускается отдельный поток для миграции)
                  dbManager.StartLogbookMigrate();

                  bool rollbackNeeded = false;

                  // Both values are overwritten on every poll through the ref parameters. Starting
                  // at 0 matches the progress object's own start, so the first increment equals
                  // the first reported value.
                  int currentProgressPermill = SetupProgress.DefaultProgressPermill;
                  bool finished = false;
                  while (true)
                  {
                     // Получаем состояние процесса (сколько проделана работа, и закончен ли процесс)
                     dbManager.LogbookMigrateState(ref currentProgressPermill, ref finished);
                     progress.DoProgress(currentProgressPermill);

                     // finished is checked before the cancel flag, so a cancel seen on the same
                     // poll that reports completion is ignored and the migration stands.
                     if (finished)
                     {
                        break;
                     }

                     if (progress.IsUserCanceled)
                     {
                        rollbackNeeded = true;
                        // отменяем миграцию
                        dbManager.CancelLogbookMigrate();
                        // after canceling break migration loop
                        break;
                     }

                     Thread.Sleep(CheckDelay);
                  }

                  try
                  {
                     // Called after both normal completion and cancel. A failure here does not
                     // abort the action; it switches to the rollback path.
                     dbManager.EndLogbookMigrate();
                  }
                  catch (Exception ex)
                  {
                     LogMessage(install, @"Error in EndLogbookMigrate() " + ex.Message);
                     rollbackNeeded = true;
                  }

                  if (rollbackNeeded)
                  {
                     // The rollback loop has no cancel check: once started, it polls until the
                     // target reports finished.
                     progress.StartRollback();

                     dbManager.StartLogbookRollback();

                     int currentRollbackPermill = SetupProgress.DefaultProgressPermill;

                     finished = false;
                     while (true)
                     {
                        // Получаем состояние отката (сколько проделана работы, и закончен ли процесс)
                        dbManager.LogbookRollbackState(ref currentRollbackPermill, ref finished);
                        progress.DoRollback(currentRollbackPermill);

                        if (finished)
                        {
                           break;
                        }

                        Thread.Sleep(CheckDelay);
                     }

                     try
                     {
                        dbManager.EndLogbookRollback();
                     }
                     catch (Exception ex)
                     {
                        LogMessage(install, @"Error in EndLogbookRollback() " + ex.Message);
                        // Rethrown so the outer catch turns it into ERROR_INSTALL_FAILURE with its
                        // message, instead of the user-exit result below.
                        throw;
                     }
                  }

                  // Reached after a completed rollback, whether cancel or a failed
                  // EndLogbookMigrate triggered it; both cases report user exit.
                  if (rollbackNeeded)
                  {
                     return Error.ERROR_INSTALL_USEREXIT;
                  }
               }
            }
            else
            {
               // если БД не существует, тогда создаем ее.
               dbManager.CreateLogbook();
            }

            return Error.ERROR_SUCCESS;
         }
         catch (Exception e)
         {
            LogMessage(install, "Error in CreateOrMigrateLogbook() with exception: " + e.Message);

            // Example: a wrapper failure gives its own text, such as
            // DbManagerManaged::StartLogbookMigrate() failed, followed on the next line by the
            // target's message, and both lines appear in the dialog.
            errorMessage = e.Message;
            if (e.InnerException != null)
            {
               errorMessage += "\n" + e.InnerException.Message;
            }

            return Error.ERROR_INSTALL_FAILURE;
         }
         finally
         {
            if (progress != null)
            {
               progress.ResetProgress();
            }
         }
      }

      /// <summary>
      /// Sends the text as a one-field info record to the installer and disposes the record
      /// afterwards.
      /// </summary>
      private void LogMessage(Install install, string message)
      {
         using (Record record = new Record(1))
         {
            record.SetString(1, message);
            install.ProcessMessage(InstallShield.Interop.Msi.InstallMessage.musgInfo, record);
         }
      }
   }
}
