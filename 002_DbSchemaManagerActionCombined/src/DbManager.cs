/*
 * Loads a DbSchema type by reflection from an assembly named in the custom action data and builds
 * one instance of it for a given DBMS instance, database and instance name. It then exposes that
 * instance's logbook create, migrate, rollback and progress-query methods as plain typed calls.
 * The constructor resolves every method up front and throws if any is missing, so each wrapper
 * later only invokes a cached MethodInfo on the shared dbSchemaObject. Each wrapper catches its
 * failure, logs it to the installer as an info message and rethrows a new exception. Apart from
 * CreateLogbook, that new exception carries the reflected method's own exception as its inner
 * exception rather than the reflection wrapper. The caller drives the order of start, state
 * polling, cancel, end and rollback; beyond the instance and the cached methods, no state is kept
 * here.
 */
using System;
using System.Reflection;
using Error = InstallShield.Interop.Msi.Error;
using Install = InstallShield.Interop.Msi.Install;
using Record = InstallShield.Interop.Msi.Record;

namespace DbSchemaManagerActionCombined
{
   class DbManager
   {
      /// <summary>
      /// Instance of the reflected DbSchema type that every wrapper invokes on. It is set once in
      /// the constructor and is not null after construction succeeds, because a null result throws
      /// below.
      /// </summary>
      private readonly object dbSchemaObject;
      /// <summary>
      /// Cached reflected methods, one per wrapper below. Each is looked up by name and exact
      /// parameter types in the constructor, which throws when any lookup returns null, so the
      /// wrappers never check them again.
      /// </summary>
      private readonly MethodInfo dbSchemaDatabaseExistsOrCanbeAttached;
      private readonly MethodInfo dbSchemaCreateLogbook;
      private readonly MethodInfo dbSchemaNeedsLogbookMigration;
      private readonly MethodInfo dbSchemaStartLogbookMigrate;
      private readonly MethodInfo dbSchemaCancelLogbookMigrate;
      private readonly MethodInfo dbSchemaEndLogbookMigrate;
      private readonly MethodInfo dbSchemaLogbookMigrateState;
      private readonly MethodInfo dbSchemaStartLogbookRollback;
      private readonly MethodInfo dbSchemaEndLogbookRollback;
      private readonly MethodInfo dbSchemaLogbookRollbackState;
      private readonly MethodInfo dbSchemaGetResourceStrings;

      private readonly Install install; //just log with it

      /// <summary>
      /// customData must hold exactly five '|'-separated fields: index 0 is the assembly path, 2
      /// the DBMS instance written as HOST\NAME, 3 the database name and 4 the instance name. Any
      /// failure here, including a bad format, a load error or a missing member, is logged and
      /// rethrown, so a half-built DbManager is never returned.
      /// </summary>
      public DbManager(Install install, string customData)
      {
         this.install = install;

         try
         {
            // parse parameters
            string[] customDataParts = customData.Split('|');
            // Example: "a|b|c" gives 3 parts and throws. An empty field still counts, so
            // "p||h\i|db|n" passes this check.
            if (customDataParts.Length != 5)
            {
               throw new Exception("CustomData has incorrect parameter count");
            }

            string pathToAssembly = customDataParts[0];
            string dbmsInstance = customDataParts[2];
            string databaseName = customDataParts[3];
            string instanceName = customDataParts[4];
            // The instance must contain exactly one backslash. The host part is dropped and
            // replaced by '.', so HOST\INST becomes .\INST, while a value with no backslash (one
            // part) or two backslashes (three parts) throws.
            const char splitChar = '\\';
            string[] nameParts = dbmsInstance.Split(splitChar);
            if (nameParts.Length != 2)
            {
               throw new Exception("Wrong instance format. dbmsInstance: " + dbmsInstance);
            }
            dbmsInstance = ".\\" + nameParts[1];

            // Loads from the given file path; a load failure throws and ends up in the catch block
            // below.
            Assembly assembly = Assembly.LoadFrom(pathToAssembly);
            if (assembly == null)
            {
               throw new Exception("Failed to load the assembly: " + pathToAssembly);
            }

            // create DBSchema
            Type dbSchemaType = assembly.GetType("Ixdalin.Core.DbSchema");
            // Only a public constructor taking exactly (string, string, string, TextWriter) in
            // this order is matched. The strings are passed as dbmsInstance, databaseName and
            // instanceName, in that order.
            Type[] constructorParameterTypes = { typeof(string), typeof(string), typeof(string), typeof(System.IO.TextWriter) };
            ConstructorInfo constructor = dbSchemaType.GetConstructor(constructorParameterTypes);
            object[] constructorParameters =
                {
                    dbmsInstance,
                    databaseName,
                    instanceName,
                    null, // TextWriter not supported
                };
            // If no such constructor exists, dbSchemaObject keeps its default null and the check
            // below throws.
            if(constructor != null)
            {
               dbSchemaObject = constructor.Invoke(constructorParameters);  
            }
           
            if (dbSchemaObject == null)
            {
               throw new Exception("Failed to instanciate : DbSchema object");
            }

            // Load methods

            dbSchemaDatabaseExistsOrCanbeAttached = dbSchemaType.GetMethod("DatabaseExistsOrCanbeAttached", new Type[] { });
            // GetMethod with an empty Type array matches only a public parameterless overload, so
            // an overload that takes arguments is not picked by these lookups.
            if (dbSchemaDatabaseExistsOrCanbeAttached == null)
            {
               throw new Exception("Failed to load the method: DbSchemaDatabaseExists");
            }

            dbSchemaCreateLogbook = dbSchemaType.GetMethod("CreateLogbook", new Type[] { });
            if (dbSchemaCreateLogbook == null)
            {
               throw new Exception("Failed to load the method: DbSchemaCreateLogbook");
            }

            dbSchemaNeedsLogbookMigration = dbSchemaType.GetMethod("NeedsLogbookMigration", new Type[] { });
            if (dbSchemaNeedsLogbookMigration == null)
            {
               throw new Exception("Failed to load the method: DbSchemaNeedsLogbookMigration");
            }

            dbSchemaStartLogbookMigrate = dbSchemaType.GetMethod("StartLogbookMigrate", new Type[] { });
            if (dbSchemaStartLogbookMigrate == null)
            {
               throw new Exception("Failed to load the method: DbSchemaStartLogbookMigrate");
            }

            dbSchemaCancelLogbookMigrate = dbSchemaType.GetMethod("CancelLogbookMigrate", new Type[] { });
            if (dbSchemaCancelLogbookMigrate == null)
            {
               throw new Exception("Failed to load the method: DbSchemaCancelLogbookMigrate");
            }

            dbSchemaEndLogbookMigrate = dbSchemaType.GetMethod("EndLogbookMigrate", new Type[] { });
            if (dbSchemaEndLogbookMigrate == null)
            {
               throw new Exception("Failed to load the method: DbSchemaEndLogbookMigrate");
            }

            // MakeByRefType matches ref or out parameters, so the target must declare (ref/out
            // int, ref/out bool). A by-value (int, bool) overload would not be found.
            Type[] dbSchemaMigrateStateArgs = { typeof(int).MakeByRefType(), typeof(bool).MakeByRefType() };
            dbSchemaLogbookMigrateState = dbSchemaType.GetMethod("LogbookMigrateState", dbSchemaMigrateStateArgs);
            if (dbSchemaLogbookMigrateState == null)
            {
               throw new Exception("Failed to load the method: DbSchemaLogbookMigrateState");
            }

            dbSchemaStartLogbookRollback = dbSchemaType.GetMethod("StartLogbookRollback", new Type[] { });
            if (dbSchemaStartLogbookRollback == null)
            {
               throw new Exception("Failed to load the method: DbSchemaStartLogbookRollback");
            }

            dbSchemaEndLogbookRollback = dbSchemaType.GetMethod("EndLogbookRollback", new Type[] { });
            if (dbSchemaEndLogbookRollback == null)
            {
               throw new Exception("Failed to load the method: DbSchemaEndLogbookRollback");
            }

            Type[] dbSchemaRollbackStateArgs = { typeof(int).MakeByRefType(), typeof(bool).MakeByRefType() };
            dbSchemaLogbookRollbackState = dbSchemaType.GetMethod("LogbookRollbackState", dbSchemaRollbackStateArgs);
            if (dbSchemaLogbookRollbackState == null)
            {
               throw new Exception("Failed to load the method: DbSchemaLogbookRollbackState");
            }

            // Three ref/out string parameters in the order create, migrate and rollback text,
            // which GetResourceStrings reads back by position.
            Type[] dbSchemaResourceStringsArgs = { typeof(string).MakeByRefType(), typeof(string).MakeByRefType(), typeof(string).MakeByRefType() };
            dbSchemaGetResourceStrings = dbSchemaType.GetMethod("GetResourceStrings", dbSchemaResourceStringsArgs);
            if (dbSchemaGetResourceStrings == null)
            {
               throw new Exception("Failed to load the method: DbSchemaGetResourceStrings");
            }
         }
         catch (Exception ex)
         {
            // Reflection wraps exceptions thrown by the invoked constructor in
            // TargetInvocationException, so the inner exception is kept as the cause when present;
            // otherwise the exception from this block itself is kept.
            LogMessage("Error in DbManagerManaged::DbManagerManaged(): ", ex);
            throw new Exception("DbManagerManaged::DbManagerManaged() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Invokes the parameterless method and unboxes its result. The cast throws if the target
      /// returns anything but a bool, and that failure goes through the same log-and-rethrow path.
      /// </summary>
      public bool DatabaseExistsOrCanbeAttached()
      {
         try
         {
            // call dbSchemaDatabaseExistsOrCanbeAttached
            return (bool)dbSchemaDatabaseExistsOrCanbeAttached.Invoke(dbSchemaObject, new object[] { });
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::DatabaseExistsOrCanbeAttached(): ", ex);
            throw new Exception("DbManagerManaged::DatabaseExistsOrCanbeAttached() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Same pattern as the other wrappers, but the caught exception is wrapped as is. When the
      /// target throws, the new exception's inner exception is the TargetInvocationException, and
      /// the target's own exception sits one level deeper.
      /// </summary>
      public void CreateLogbook()
      {
         try
         {
            // call dbSchemaCreateLogbook
            dbSchemaCreateLogbook.Invoke(dbSchemaObject, new object[] { });
         }
         catch(Exception ex)
         {
            LogMessage("Error in DbManagerManaged::CreateLogbook(): ", ex);
            throw new Exception("DbManagerManaged::CreateLogbook() failed", ex);
         }
      }

      public bool NeedsLogbookMigration()
      {
         try
         {
            // call dbSchemaNeedsLogbookMigration
            return (bool)dbSchemaNeedsLogbookMigration.Invoke(dbSchemaObject, new object[] { });
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::NeedsLogbookMigration(): ", ex);
            throw new Exception("DbManagerManaged::NeedsLogbookMigration() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Only starts the migration. Progress is then read through LogbookMigrateState and the run
      /// is closed with EndLogbookMigrate, which is the order CreateOrMigrateLogbook uses.
      /// </summary>
      public void StartLogbookMigrate()
      {
         try
         {
            // call dbSchemaStartLogbookMigrate
            dbSchemaStartLogbookMigrate.Invoke(dbSchemaObject, new object[] { });
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::StartLogbookMigrate(): ", ex);
            throw new Exception("DbManagerManaged::StartLogbookMigrate() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Called when the user cancels during polling; EndLogbookMigrate is still called after it.
      /// </summary>
      public void CancelLogbookMigrate()
      {
         try
         {
            // call dbSchemaCancelLogbookMigrate
            dbSchemaCancelLogbookMigrate.Invoke(dbSchemaObject, new object[] { });
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::CancelLogbookMigrate(): ", ex);
            throw new Exception("DbManagerManaged::CancelLogbookMigrate() failed", ex.InnerException ?? ex);
         }
      }

      public void EndLogbookMigrate()
      {
         try
         {
            // call dbSchemaEndLogbookMigrate
            dbSchemaEndLogbookMigrate.Invoke(dbSchemaObject, new object[] { });
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::EndLogbookMigrate(): ", ex);
            throw new Exception("DbManagerManaged::EndLogbookMigrate() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// The ref values are boxed into an object array, and Invoke writes the target's ref/out
      /// results back into that array, so they are read back by position after the call. Example:
      /// passing 0 and false to a target that sets 420 and false leaves parameters as {420, false},
      /// which become the caller's new values.
      /// </summary>
      public void LogbookMigrateState(ref int permill, ref bool finished)
      {
         try
         {
            // call dbSchemaLogbookMigrateState
            object[] parameters = { permill, finished };
            dbSchemaLogbookMigrateState.Invoke(dbSchemaObject, parameters);
            permill = (int)parameters[0];
            finished = (bool)parameters[1];
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::LogbookMigrateState(): ", ex);
            throw new Exception("DbManagerManaged::LogbookMigrateState() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Follows the same start, poll and end sequence as migration: StartLogbookRollback, then
      /// LogbookRollbackState until finished, then EndLogbookRollback.
      /// </summary>
      public void StartLogbookRollback()
      {
         try
         {
            // call dbSchemaStartLogbookRollback
            dbSchemaStartLogbookRollback.Invoke(dbSchemaObject, new object[] { });
         }
         catch(Exception ex)
         {
            LogMessage("Error in DbManagerManaged::StartLogbookRollback(): ", ex);
            throw new Exception("DbManagerManaged::StartLogbookRollback() failed", ex.InnerException ?? ex);
         }
      }

      public void EndLogbookRollback()
      {
         try
         {
            // call dbSchemaEndLogbookRollback
            dbSchemaEndLogbookRollback.Invoke(dbSchemaObject, new object[] { });
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::EndLogbookRollback(): ", ex);
            throw new Exception("DbManagerManaged::EndLogbookRollback() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Same boxing and read-back as LogbookMigrateState, applied to the rollback state method.
      /// </summary>
      public void LogbookRollbackState(ref int permill, ref bool finished)
      {
         try
         {
            // call dbSchemaLogbookRollbackState
            object[] parameters = { permill, finished };
            dbSchemaLogbookRollbackState.Invoke(dbSchemaObject, parameters);
            permill = (int)parameters[0];
            finished = (bool)parameters[1];
         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::LogbookRollbackState(): ", ex);
            throw new Exception("DbManagerManaged::LogbookRollbackState() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// The incoming values are discarded. All three are set to empty before the call, so the
      /// target sees empty strings, and whatever it writes back replaces them, including a null.
      /// </summary>
      public void GetResourceStrings(ref string createLogbookDb, ref string migrateLogbookDb, ref string rollbackLogbookDb )
      {
         try
         {
            createLogbookDb = string.Empty;
            migrateLogbookDb = string.Empty;
            rollbackLogbookDb = string.Empty;

            // call GetResourceStringsMethod
            object[] parameters = { createLogbookDb, migrateLogbookDb, rollbackLogbookDb };
            dbSchemaGetResourceStrings.Invoke(dbSchemaObject, parameters);
            createLogbookDb = (string)parameters[0];
            migrateLogbookDb = (string)parameters[1];
            rollbackLogbookDb = (string)parameters[2];

         }
         catch (Exception ex)
         {
            LogMessage("Error in DbManagerManaged::GetResourceStrings(): ", ex);
            throw new Exception("DbManagerManaged::GetResourceStrings() failed", ex.InnerException ?? ex);
         }
      }

      /// <summary>
      /// Builds a one-field record from the prefix plus the inner exception's message when there is
      /// one, otherwise the exception's own message. It sends the record to the installer as an
      /// info message and disposes it afterwards. Example: a TargetInvocationException wrapping a
      /// timeout logs the prefix followed by the timeout's message.
      /// </summary>
      private void LogMessage(string error, Exception e)
      {
         using (Record record = new Record(1))
         {
            record.SetString(1, error + (e.InnerException == null ? e.Message : e.InnerException.Message));
            install.ProcessMessage(InstallShield.Interop.Msi.InstallMessage.musgInfo, record);
         }
      }

   }
}
