// Stand-in for the setup engine's managed interop (InstallShield.Interop.Msi); Windows Installer
// does not run here. The engine's side is a session: its properties, its run modes, and whoever
// answers each message (the installer's UI). A host creates one and hands its Handle to the
// custom action. Numbers are Windows Installer's documented ones.
using System;
using System.Collections.Generic;

namespace InstallShield.Interop
{
   public static class Msi
   {
      private static readonly Dictionary<int, Install> Sessions = new Dictionary<int, Install>();

      public enum Error
      {
         ERROR_SUCCESS = 0,
         ERROR_INSTALL_USEREXIT = 1602,
         ERROR_INSTALL_FAILURE = 1603
      }

      public enum InstallMessage
      {
         musgError = 0x01000000,
         musgAbortRetryIgnore = 2,
         musgInfo = 0x04000000,
         musgActionStart = 0x08000000,
         musgProgressData = 0x0A000000,
         musgCommonData = 0x0B000000
      }

      public enum Id
      {
         Cancel = 2,
         Abort = 3,
         Retry = 4,
         Ignore = 5,
         Continue = 11
      }

      public enum RunMode
      {
         Scheduled = 16
      }

      /// <summary>The session that the engine handed to a custom action under this handle.</summary>
      public static Install CustomActionHandle(int handle)
      {
         lock (Sessions)
         {
            return Sessions[handle];
         }
      }

      public class Record : IDisposable
      {
         private readonly object[] fields;

         public Record(int count)
         {
            fields = new object[count + 1];
         }

         public void SetString(int field, string value) => fields[field] = value;

         public void SetInteger(int field, int value) => fields[field] = value;

         public string GetString(int field) => Convert.ToString(fields[field]);

         public int GetInteger(int field) => Convert.ToInt32(fields[field]);

         public void Dispose()
         {
         }
      }

      public class Install : IDisposable
      {
         private static int lastHandle;
         private readonly IDictionary<string, string> properties;
         private readonly Func<InstallMessage, Record, Id> userInterface;
         private readonly RunMode[] modes;

         /// <summary>Opens a session; userInterface answers each message that the action sends.</summary>
         public Install(IDictionary<string, string> properties, Func<InstallMessage, Record, Id> userInterface, params RunMode[] modes)
         {
            this.properties = properties;
            this.userInterface = userInterface;
            this.modes = modes;
            lock (Sessions)
            {
               Handle = ++lastHandle;
               Sessions.Add(Handle, this);
            }
         }

         public int Handle { get; }

         public string GetProperty(string name) => properties.TryGetValue(name, out string value) ? value : string.Empty;

         public bool GetMode(RunMode mode) => Array.IndexOf(modes, mode) >= 0;

         public Id ProcessMessage(InstallMessage messageType, Record record) => userInterface(messageType, record);

         /// <summary>The handle stays the engine's: the session ends with the engine.</summary>
         public void Dispose()
         {
         }
      }
   }
}
