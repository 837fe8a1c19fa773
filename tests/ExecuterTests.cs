/*
 * Runs Executer.exe under Mono and checks its exit code and the lines it appends to
 * SetupExecuter.log under the common application data folder. Its arguments, as these tests use
 * them, are a program, that program's arguments and a working directory. Fewer than two arguments
 * give 1, and a program that cannot start gives 4.
 */
using System;
using System.IO;
using Xunit;

namespace SetupToolkit.Tests
{
    public class ExecuterTests
    {
        private static readonly string Log = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixdalin", "VMS", "Log", "SetupExecuter.log");

        /// <summary>Runs the executer and returns its exit code with what this run appended to the log.</summary>
        private static (int Code, string Log) Run(string args)
        {
            // The log is shared by every run, so only text past its length before this run is
            // read; a missing log counts as length 0.
            long start = File.Exists(Log) ? new FileInfo(Log).Length : 0;
            // MONO_IOMAP=all lets Mono resolve Windows-style paths in the child.
            int code = Child.Run("Executer.exe", args, "MONO_IOMAP=all").Code;
            using (var reader = new StreamReader(File.OpenRead(Log)))
            {
                reader.BaseStream.Seek(start, SeekOrigin.Begin);
                return (code, reader.ReadToEnd());
            }
        }

        [Fact]
        public void RunsTheStepInItsWorkingDirectoryAndLogsIt()
        {
            string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

            // The quoted part reaches the executer as one argument, -c 'pwd > wd.txt', which it
            // logs in quotes.
            var result = Run("/bin/sh \"-c 'pwd > wd.txt'\" " + directory);

            Assert.Equal(0, result.Code);
            Assert.Equal(directory, File.ReadAllText(Path.Combine(directory, "wd.txt")).Trim());
            Assert.Contains("Process started successfully: '/bin/sh' '-c 'pwd > wd.txt''", result.Log);
            Assert.Contains("Process exited: 0", result.Log);
            Assert.Contains("Process terminated.", result.Log);
        }

        [Fact]
        public void FewerThanTwoArgumentsReturnOne()
        {
            var result = Run("/bin/true");

            Assert.Equal(1, result.Code);
            Assert.Contains("started with 1 arguments: /bin/true", result.Log);
            Assert.Contains("Terminated because of wrong command line args.", result.Log);
            Assert.DoesNotContain("Try to start", result.Log);
        }

        [Fact]
        public void ProgramThatCannotStartReturnsFour()
        {
            var result = Run("/nonexistent/setup.exe x");

            Assert.Equal(4, result.Code);
            Assert.Contains("Process failed to start: '/nonexistent/setup.exe' 'x'.", result.Log);
            Assert.Contains("Execution failed. Underlying message:", result.Log);
            Assert.Contains("Process terminated.", result.Log);
        }
    }
}
