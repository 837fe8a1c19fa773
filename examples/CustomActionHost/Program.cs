// Example host: plays the setup engine's part for the deferred custom action and no more.
// Usage: CustomActionHost.exe "<path to Ixdalin.Core.dll>|x|HOST\INSTANCE|database|instance"
using System;
using System.Collections.Generic;
using InstallShield.Interop;

namespace CustomActionHost
{
   /// <summary>
   /// Written by the Ctrl+C handler on another thread and read in Answer, hence volatile.
   /// </summary>
   internal class Program
   {
      private static volatile bool cancelPressed;
      private static int position;

      private static int Main(string[] args)
      {
         // Ctrl+C is the installer's Cancel button: the next progress message is answered Cancel.
         Console.CancelKeyPress += (sender, e) =>
         {
            // Keeps the process running after Ctrl+C, so the action still gets Cancel and can roll
            // back.
            e.Cancel = true;
            cancelPressed = true;
         };

         var properties = new Dictionary<string, string> { { "CustomActionData", args.Length > 0 ? args[0] : string.Empty } };
         // Scheduled makes the session deferred; without it CreateSchema returns 1603 without
         // sending a message or creating the database, as CustomActionTests show.
         using (var session = new Msi.Install(properties, Answer, Msi.RunMode.Scheduled))
         {
            int code = new DbSchemaManagerActionCombined.DbSchemaManagerActionCombined().CreateSchema(session.Handle);
            Console.WriteLine("CreateSchema returned {0}", code);
            return code;
         }
      }

      private static Msi.Id Answer(Msi.InstallMessage messageType, Msi.Record record)
      {
         // The type is in the top byte and flags are below it: an Abort/Retry/Ignore error arrives
         // as 0x01000002 and masks to musgError. 0xFF000000 exceeds int.MaxValue, hence unchecked.
         switch ((int)messageType & unchecked((int)0xFF000000))
         {
            case (int)Msi.InstallMessage.musgInfo:
               Console.WriteLine("Info: {0}", record.GetString(1));
               return 0;
            case (int)Msi.InstallMessage.musgActionStart:
               Console.WriteLine("Action {0}: {1}", record.GetString(1), record.GetString(2));
               return 0;
            case (int)Msi.InstallMessage.musgProgressData:
               // Field 1 of 0 resets the bar, and 2 adds field 2 to the running position; other
               // kinds are only checked for Cancel.
               if (record.GetInteger(1) == 0)
               {
                  position = 0;
               }
               else if (record.GetInteger(1) == 2)
               {
                  position += record.GetInteger(2);
                  Console.WriteLine("Progress: {0}", position);
               }
               // Cancel is answered only here, so Ctrl+C waits for the next progress message;
               // clearing the flag makes one press cancel once.
               if (cancelPressed)
               {
                  cancelPressed = false;
                  return Msi.Id.Cancel;
               }
               return 0;
            case (int)Msi.InstallMessage.musgError:
               Console.WriteLine(record.GetString(0));
               Console.Write("Abort, Retry or Ignore? [A/R/I] ");
               // End of input, or any answer not starting with R or I, means Abort.
               string answer = (Console.ReadLine() ?? "A").Trim().ToUpperInvariant();
               return answer.StartsWith("R") ? Msi.Id.Retry : answer.StartsWith("I") ? Msi.Id.Ignore : Msi.Id.Abort;
            default:
               return 0;
         }
      }
   }
}
