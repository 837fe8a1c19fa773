/*
 * Launches the program named on its command line, waits for it to end and turns its exit code into
 * this program's own exit code. Every run is appended to a shared log file. Main reads the
 * arguments and checks them, then hands them to StartProcess, which builds the start info and
 * starts the child. A nonzero exit code other than 3010 or 1641 also shows an error box and opens
 * the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Executer
{
    class Executer
    {
        /// <summary>
        /// Kept under the machine-wide application data folder rather than a per-user one.
        /// </summary>
        private static readonly string logDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"Ixdalin\VMS\Log");

        [STAThread]
        static int Main(string[] args)
        {
            // Creates any missing parent folders and does nothing if the folder already exists, so
            // the append below cannot fail for lack of a folder.
            Directory.CreateDirectory(logDirectory);

            var logFilename = Path.Combine(logDirectory, "SetupExecuter.log");

            // Appends rather than overwrites, so earlier runs stay in the file, each followed by a
            // blank line.
            using (StreamWriter log = File.AppendText(logFilename))
            {
                log.AutoFlush = true;

                // arguments for the executer are required!
                // 1. absolute path and filename of the file to start.
                // 2. the command line arguments that the starting program will need to get running
                // If needed a working directiory can be set as 3rd parameter

                string fileName = (args != null && args.Length > 0) ? args[0] : null;
                string commandLineArgs = (args != null && args.Length > 1) ? args[1] : null;
                string workingDirectory;
                if (args != null && args.Length > 2)
                    workingDirectory = args[2];
                else
                    workingDirectory = Path.GetDirectoryName(fileName);

                // Placeholder {3} is the executable's name, so a line reads like "date Name.exe
                // started with 2 arguments: a, b".
                log.WriteLine("{0} {3} started with {1} arguments: {2}",
                              DateTime.Now,
                              (args == null) ? 0 : args.Length,
                              String.Join(", ", args),
                              AppDomain.CurrentDomain.FriendlyName);

                // Checked after the arguments are logged, so bad calls are still recorded; this
                // return is outside the try, so no "terminated" line follows.
                if ((args == null) || (args.Length < 2))
                {
                    log.WriteLine("Terminated because of wrong command line args. Application should have at least 2 arguments.");
                    log.WriteLine();
                    return 1;
                }

                try
                {
                    log.WriteLine("{0} Try to start the program {1} with arguments {2} .", DateTime.Now,
                                  fileName, commandLineArgs);

                    var process = StartProcess(fileName, workingDirectory, commandLineArgs, log);
                    process.WaitForExit();

                    log.WriteLine("{0} Process exited: {1}", DateTime.Now, process.ExitCode);

                    // These two codes go back to the caller unchanged, with no error box.
                    if (process.ExitCode == 3010 || process.ExitCode == 1641) 
                    {
                        return process.ExitCode;
                    }

                    if (process.ExitCode != 0)
                    {
                        var message = string.Format("Process failed with error {0}.", process.ExitCode);
                        log.WriteLine(string.Format("{0} {1}", DateTime.Now, message));
                        log.Flush();
                        MessageBox.Show(string.Format("{0}\nPlease check logfile {1}.", message, logFilename), AppDomain.CurrentDomain.FriendlyName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // MessageBox.Show blocks until the user closes the box, and only then is
                        // the log file itself opened for reading.
                        Process.Start(new ProcessStartInfo(logFilename)
                                          {
                                              WorkingDirectory = Path.GetDirectoryName(logFilename)
                                          });
                        return process.ExitCode;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                    log.WriteLine("{0} Execution failed. Underlying message: {1}", DateTime.Now,
                                  exception.Message);
                    // Any exception, including a failed start rethrown by StartProcess, ends with
                    // exit code 4.
                    return 4;
                }
                finally
                {
                    // Runs on every return inside the try, so each launch attempt ends its log
                    // entry the same way.
                    log.WriteLine("{0} Process terminated.", DateTime.Now);
                    log.WriteLine();
                }
            }
            // Reached only when the child exited with 0.
            return 0;
        }

        private static Process StartProcess(string fileName, string workingDirectory, string args, StreamWriter log)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = fileName;

            // When the directory comes from a file name without a folder, such as "setup.exe", it
            // is empty and the default working directory is used.
            if (workingDirectory != string.Empty)
                startInfo.WorkingDirectory = workingDirectory;

            if (!String.IsNullOrEmpty(args))
                startInfo.Arguments = args;

            Process process = new Process();
            process.StartInfo = startInfo;

            try
            {
                if (process.Start())
                    log.WriteLine("{0} Process started successfully: '{1}' '{2}'.", DateTime.Now, fileName, args);
            }
            catch
            {
                log.WriteLine("{0} Process failed to start: '{1}' '{2}'.", DateTime.Now, fileName, args);
                // Rethrown so Main's handler logs the exception message and returns 4.
                throw;
            }

            return process;
        }
    }
}
