/*
 * Starts a built program of the toolkit under mono, with stdin and stdout redirected, the
 * temporary folder as working directory and extra NAME=value variables; Run returns its exit code
 * and all of its output.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SetupToolkit.Tests
{
    /// <summary>Runs a built program of the toolkit under Mono, as its user does.</summary>
    internal static class Child
    {
        public static Process Start(string exe, string args, params string[] environment)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = Path.GetTempPath()
            };
            foreach (string pair in environment)
            {
                int split = pair.IndexOf('=');
                // Splits at the first '=', so a value may itself hold '='.
                info.EnvironmentVariables[pair.Substring(0, split)] = pair.Substring(split + 1);
            }
            return Process.Start(info);
        }

        public static (int Code, string Output) Run(string exe, string args, params string[] environment)
        {
            using (Process process = Start(exe, args, environment))
            {
                // Reading to the end before waiting keeps a full output pipe from stalling the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }
}
