/*
 * Starts one of the built programs under mono in a working folder of its own, with a farm file
 * written there and named through SHAREPOINT_FARM. It waits up to two minutes and gives back
 * everything the program wrote, standard output first and then standard error. NewFolder makes a
 * uniquely named temp folder for each run, so runs never share a farm file or log files. Host is
 * the shortcut the branding and web part tests use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>Runs one of the project's programs under Mono, as its users do, over a farm file of the test's own.</summary>
    static class Run
    {
        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string Program(string exe, string farm, string folder, params string[] args)
        {
            string farmFile = Path.Combine(folder, "farm.xml");
            File.WriteAllText(farmFile, "<Farm>" + farm + "</Farm>");
            // Each argument is wrapped in double quotes, so one holding spaces reaches the program
            // as a single argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.EnvironmentVariables["SHAREPOINT_FARM"] = farmFile;
            // Mono's IO map lets the programs use paths with backslashes or different letter case
            // on a case-sensitive file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Both streams are read asynchronously before waiting, so a program that fills one
                // pipe can't block while its exit is awaited.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                    process.Kill();
                // A timed-out run gives whatever it wrote before it was killed, and the test then
                // fails on the comparison.
                return output.Result + error.Result;
            }
        }

        public static string Host(string farm, params string[] args)
        {
            return Program("SharePointHost.exe", farm, NewFolder(), args);
        }
    }
}
