/*
 * Drives DbSchemaManagerActionCombined.CreateSchema through a stub session whose UI lambda records
 * each message as text and replies with the test's answer function. The SQL Server is a fresh
 * temporary folder, found through IXDALIN_SQLSERVER_ROOT, with an instance folder SQLEXPRESS and a
 * Logbook file holding the schema version. Each test then checks the returned code, that version
 * and the recorded messages. xUnit builds a new instance per test, so the folder and the list
 * start empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InstallShield.Interop;
using Ixdalin.Core;
using Xunit;

namespace SetupToolkit.Tests
{
    /// <summary>Calls CreateSchema as the setup engine does, answering each message itself.</summary>
    public class CustomActionTests
    {
        private readonly string server = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string database;
        private readonly List<string> messages = new List<string>();

        /// <summary>How an error message that asks Abort, Retry or Ignore is recorded.</summary>
        private static readonly string Prompt = (int)(Msi.InstallMessage.musgError | Msi.InstallMessage.musgAbortRetryIgnore) + ": ";

        public CustomActionTests()
        {
            // Only the instance folder exists at first; the Logbook file is what CreateSchema
            // creates or migrates.
            database = Path.Combine(Directory.CreateDirectory(Path.Combine(server, "SQLEXPRESS")).FullName, "Logbook");
            Environment.SetEnvironmentVariable("IXDALIN_SQLSERVER_ROOT", server);
        }

        /// <summary>
        /// Five pipe-separated fields; "a|b", with two, fails with an incorrect parameter count in
        /// the failure test.
        /// </summary>
        private static string Data(string instance) =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ixdalin.Core.dll") + "|x|" + instance + "|Logbook|inst";

        /// <summary>Records each message as "type: fields" and lets answer reply to it.</summary>
        private int CreateSchema(string data, Func<string, Msi.Id> answer, bool deferred = true)
        {
            var session = new Msi.Install(
                new Dictionary<string, string> { { "CustomActionData", data } },
                (type, record) =>
                {
                    // Progress shows fields 1 to 4 as integers, e.g. "progress: 2 50 0 0"; any
                    // type other than the three named is recorded by number with field 0.
                    string message = type == Msi.InstallMessage.musgProgressData
                        ? "progress: " + string.Join(" ", Enumerable.Range(1, 4).Select(record.GetInteger))
                        : type == Msi.InstallMessage.musgActionStart ? "action: " + record.GetString(2)
                        : type == Msi.InstallMessage.musgInfo ? "info: " + record.GetString(1) : (int)type + ": " + record.GetString(0);
                    // Recorded before answer runs, so answer sees the current message already
                    // counted in messages.
                    messages.Add(message);
                    return answer(message);
                },
                deferred ? new[] { Msi.RunMode.Scheduled } : new Msi.RunMode[0]);
            return new DbSchemaManagerActionCombined.DbSchemaManagerActionCombined().CreateSchema(session.Handle);
        }

        private string Version => File.ReadAllText(database);

        [Fact]
        public void CreatesAMissingDatabase()
        {
            Assert.Equal(0, CreateSchema(Data(@"HOST\SQLEXPRESS"), message => 0));

            Assert.Equal(DbSchema.CurrentVersion.ToString(), Version);
            Assert.Contains("info: Creation successful", messages);
        }

        [Fact]
        public void MigratesAnOlderDatabaseDrivingTheProgressBar()
        {
            File.WriteAllText(database, "1");

            Assert.Equal(0, CreateSchema(Data(@"HOST\SQLEXPRESS"), message => 0));

            Assert.Equal(DbSchema.CurrentVersion.ToString(), Version);
            string[] progress = messages.Where(m => m.StartsWith("progress") || m.StartsWith("action")).ToArray();
            Assert.Equal(new[] { "progress: 0 1000 0 0", "action: Migrating the logbook database", "progress: 1 1 0 0" }, progress.Take(3));
            // Split gives ["progress:", "2", increment, ...], so index 2 is each increment;
            // together they must sum to the reset's total of 1000.
            int[] deltas = progress.Skip(3).TakeWhile(m => m.StartsWith("progress: 2 ")).Select(m => int.Parse(m.Split(' ')[2])).ToArray();
            Assert.True(deltas.Length > 2);
            Assert.All(deltas, delta => Assert.InRange(delta, 0, 1000));
            Assert.Equal(1000, deltas.Sum());
            // After the migration, a second bar follows for creating the database.
            Assert.Equal(
                new[] { "progress: 0 1000 0 0", "action: Creating the logbook database", "progress: 1 1 0 0", "progress: 2 950 0 0" },
                progress.Skip(3 + deltas.Length));
        }

        [Fact]
        public void CancelRollsTheMigrationBackAndReturnsUserExit()
        {
            File.WriteAllText(database, "1");
            bool canceled = false;

            int code = CreateSchema(Data(@"HOST\SQLEXPRESS"), message =>
            {
                // The count includes the message being answered, so this cancels at the second
                // increment, while the migration runs.
                if (!canceled && message.StartsWith("progress: 2 ") && messages.Count(m => m.StartsWith("progress: 2 ")) == 2)
                {
                    canceled = true;
                    return Msi.Id.Cancel;
                }
                return 0;
            });

            Assert.Equal(1602, code);
            // Version 1 again means the rollback undid the migration.
            Assert.Equal("1", Version);
            Assert.Contains("action: Rolling back the logbook database", messages);
            // Field 3 = 1 on a reset is Windows Installer's backward direction, used for the
            // rollback bar.
            Assert.Contains("progress: 0 1000 1 0", messages);

            // A cancel while the progress bar is set up returns before the migration starts.
            messages.Clear();
            // Removing the first run's backup lets the next assert show that this run made none.
            File.Delete(database + ".bak");
            Assert.Equal(1602, CreateSchema(Data(@"HOST\SQLEXPRESS"), message => message == "progress: 1 1 0 0" ? Msi.Id.Cancel : 0));
            Assert.False(File.Exists(database + ".bak"));
            Assert.DoesNotContain("action: Rolling back the logbook database", messages);
        }

        [Fact]
        public void AFailureAsksAbortRetryIgnoreAndActsOnTheAnswer()
        {
            Assert.Equal(1602, CreateSchema("a|b", message => Msi.Id.Abort));
            Assert.Contains(Prompt + "Error in DBManager: Create or migrate Logbook failed.\nDbManagerManaged::DbManagerManaged() failed\nCustomData has incorrect parameter count", messages);

            // Without a backslash the instance is rejected; Ignore lets the action return 0 with
            // no database made.
            Assert.Equal(0, CreateSchema(Data("HOSTSQLEXPRESS"), message => message.StartsWith(Prompt) ? Msi.Id.Ignore : 0));
            Assert.Contains(messages, m => m.StartsWith(Prompt) && m.EndsWith("Wrong instance format. dbmsInstance: HOSTSQLEXPRESS"));
            Assert.False(File.Exists(database));

            messages.Clear();
            // The core DLL cannot be found; Abort at the prompt gives 1602 and an info message.
            Assert.Equal(1602, CreateSchema("/nonexistent/Ixdalin.Core.dll|x|HOST\\SQLEXPRESS|Logbook|inst", message => message.StartsWith(Prompt) ? Msi.Id.Abort : 0));
            Assert.Contains("info: Сreation aborted by user", messages);

            // Retry tries again: here the instance is there by the second try.
            messages.Clear();
            Assert.Equal(0, CreateSchema(Data(@"HOST\LATE"), message =>
            {
                if (!message.StartsWith(Prompt))
                {
                    return 0;
                }
                // Creating the folder before answering Retry makes the second attempt succeed, so
                // exactly one prompt is expected.
                Directory.CreateDirectory(Path.Combine(server, "LATE"));
                return Msi.Id.Retry;
            }));
            Assert.Equal(1, messages.Count(m => m.StartsWith(Prompt)));
            Assert.True(File.Exists(Path.Combine(server, "LATE", "Logbook")));
        }

        [Fact]
        public void OutsideDeferredModeItFailsWithNothingDone()
        {
            // Without Scheduled in the session, the action fails before sending any message or
            // touching the database.
            Assert.Equal(1603, CreateSchema(Data(@"HOST\SQLEXPRESS"), message => 0, deferred: false));

            Assert.Empty(messages);
            Assert.False(File.Exists(database));
        }
    }
}
