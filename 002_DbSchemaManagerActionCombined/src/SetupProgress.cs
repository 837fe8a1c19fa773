/*
 * Drives the installer's progress bar and action text for one migration run, using ProgressData
 * and ActionStart messages and measuring progress in permill of a 1000-tick range. StartProgress
 * or StartRollback must come first to set the range and direction. DoProgress and DoRollback then
 * send only the difference from the last reported value, and ResetProgress returns the bar to a
 * forward state. Several messages check for a Cancel answer and set a flag that is never cleared
 * and is read through IsUserCanceled. Both records are reused across calls, so each message
 * rewrites only the fields it sets.
 */
using static InstallShield.Interop.Msi;

namespace DbSchemaManagerActionCombined
{
   class SetupProgress
   {
      private readonly string actionName;   // Logbook migration action name
      private readonly string createLogbookDescription;
      private readonly string progressDescription;
      private readonly string rollbackDescription;

      /// <summary>
      /// Last normalized value sent, shared by DoProgress and DoRollback; each update sends only
      /// the difference from it.
      /// </summary>
      private int progressPermill;
      public const int DefaultProgressPermill = 0;
      private const int MaxProgressPermill = 1000;

      /// <summary>
      /// Reused for every progress message, with field 1 selecting the message kind; the code uses
      /// 0 to set the range, 1 before updates and 2 for increments.
      /// </summary>
      private readonly Record progressRec;   // Progress record
      private readonly Record actionRec;   // Action record

      private readonly Install install; //just log with it

      private bool isUserCanceled;

      /// <summary>
      /// Only builds the records; nothing is sent until StartProgress or StartRollback is called.
      /// </summary>
      public SetupProgress(Install install, string actionName, string createLogbookDescription, string progressDescription, string rollbackDescription)
      {
         this.install = install;
         this.actionName = actionName;
         this.createLogbookDescription = createLogbookDescription;
         this.progressDescription = progressDescription;
         this.rollbackDescription = rollbackDescription;

         progressPermill = DefaultProgressPermill;

         progressRec = new Record(4);   // 4 parameters ('Text', 'Total', 'Direction', 'Reset')
         actionRec = new Record(3);   // 3 parameters ('Action', 'Description', 'Template')
      }

      public void StartProgress()
      {
         // Set up installation progress bar
         progressRec.SetInteger(1, 0);   // 0 = Set progress range
         progressRec.SetInteger(2, MaxProgressPermill);   // 1000 permill in full range total
         progressRec.SetInteger(3, 0);   // 0 = Progress Forward
         progressRec.SetInteger(4, 0);   // Reset progress range

         // No cancel check on this message; only the later type-1 message below can set the flag.
         install.ProcessMessage(InstallMessage.musgProgressData, progressRec);

         // Start action
         actionRec.SetString(1, actionName);
         actionRec.SetString(2, progressDescription);
         actionRec.SetString(3, string.Empty);
         install.ProcessMessage(InstallMessage.musgActionStart, actionRec);

         // Start LogformDatabase migration instruction 
         progressRec.SetInteger(1, 1);
         progressRec.SetInteger(2, 1);
         progressRec.SetInteger(3, 0);
         if (install.ProcessMessage(InstallMessage.musgProgressData, progressRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }

      public bool IsUserCanceled => isUserCanceled;

      /// <summary>
      /// Clamps the value to 0..1000: -5 becomes 0, 1200 becomes 1000 and 450 stays 450, so an
      /// out-of-range report cannot push the bar past its range.
      /// </summary>
      public int Normalize(int currentProgressPermill)
      {
         if (currentProgressPermill < 0)
         {
            return DefaultProgressPermill;
         }

         return currentProgressPermill <= MaxProgressPermill ? currentProgressPermill : MaxProgressPermill;
      }

      // migration's progress
      public void DoProgress(int currentProgressPermill)
      {
         currentProgressPermill = this.Normalize(currentProgressPermill);
         // Example: after 300, a report of 450 sends an increment of 150, while a report lower
         // than the last one gives a negative delta.
         int delta = currentProgressPermill - this.progressPermill;
         this.progressPermill = currentProgressPermill;

         progressRec.SetInteger(1, 2);   // 2 = update
         progressRec.SetInteger(2, delta);
         if (install.ProcessMessage(InstallMessage.musgProgressData, progressRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }

      /// <summary>
      /// Same three messages as StartProgress, but with direction 1 and the rollback description.
      /// </summary>
      public void StartRollback()
      {
         // Set up rollback progress bar
         progressRec.SetInteger(1, 0);   // 0 = Set progress range
         progressRec.SetInteger(2, SetupProgress.MaxProgressPermill);   // 1000 permill in full range total
         progressRec.SetInteger(3, 1);   // 1 = Progress Backward
         progressRec.SetInteger(4, 0);   // Reset progress range

         install.ProcessMessage(InstallMessage.musgProgressData, progressRec);

         // Start rollback action
         actionRec.SetString(1, actionName);
         actionRec.SetString(2, rollbackDescription);
         actionRec.SetString(3, string.Empty);
         install.ProcessMessage(InstallMessage.musgActionStart, actionRec);

         // Start rollback Logformation migration  rollback instruction (move in back direction)
         progressRec.SetInteger(1, 1);
         progressRec.SetInteger(2, 1);
         progressRec.SetInteger(3, 0);
         if (install.ProcessMessage(InstallMessage.musgProgressData, progressRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }

      // rollback's progress
      public void DoRollback(int currentProgressPermill)
      {
         currentProgressPermill = this.Normalize(currentProgressPermill);
         int delta = currentProgressPermill - this.progressPermill;
         this.progressPermill = currentProgressPermill;

         progressRec.SetInteger(1, 2);   // 2 = update
         progressRec.SetInteger(2, delta);
         if (install.ProcessMessage(InstallMessage.musgProgressData, progressRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }

      /// <summary>
      /// Called from the caller's finally block. It sets a forward range again and shows the create
      /// description, then advances 1000 - 50 = 950 ticks in one step.
      /// </summary>
      public void ResetProgress()
      {
         // Return installation progress bar to normal state
         progressRec.SetInteger(1, 0);   // 0 = Set progress range
         progressRec.SetInteger(2, MaxProgressPermill);   // 1000 permill in full range total
         progressRec.SetInteger(3, 0);   // 0 = Progress Forward
         progressRec.SetInteger(4, 0);   // Reset progress range
         install.ProcessMessage(InstallMessage.musgProgressData, progressRec);

         actionRec.SetString(1, actionName);
         actionRec.SetString(2, createLogbookDescription);
         actionRec.SetString(3, string.Empty);
         install.ProcessMessage(InstallMessage.musgActionStart, actionRec);

         // Start migration instruction 
         progressRec.SetInteger(1, 1);
         progressRec.SetInteger(2, 1);
         progressRec.SetInteger(3, 0);
         install.ProcessMessage(InstallMessage.musgProgressData, progressRec);

         // Finish migration instruction 
         progressRec.SetInteger(1, 2);
         progressRec.SetInteger(2, MaxProgressPermill - 50);
         if (install.ProcessMessage(InstallMessage.musgProgressData, progressRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }

      /// <summary>
      /// Sends a common-data message in which field 1 = 2 selects the Cancel button setting and
      /// field 2 = 0 hides it, while EnableCancel sends 1 to show it. Both reuse actionRec, so its
      /// fields 1 and 2 become integers and field 3 keeps its last string.
      /// </summary>
      public void DisableCancel()
      {
         actionRec.SetInteger(1, 2);
         actionRec.SetInteger(2, 0);
         if (install.ProcessMessage(InstallMessage.musgCommonData, actionRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }

      public void EnableCancel()
      {
         actionRec.SetInteger(1, 2);
         actionRec.SetInteger(2, 1);
         if (install.ProcessMessage(InstallMessage.musgCommonData, actionRec) == Id.Cancel)
         {
            isUserCanceled = true;
         }
      }
   }
}
