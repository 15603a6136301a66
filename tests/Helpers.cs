using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The forms share one X display and the database tests share tables: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Marshal.Tests
{
    static class Helpers
    {
        /// <summary>The ODBC connection string of the test database: MARSHAL_ODBC, else PostgreSQL on this machine.</summary>
        public static string ConnectionString
        {
            get { return Environment.GetEnvironmentVariable("MARSHAL_ODBC") ?? "Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=marshal;Uid=marshal;Pwd=marshal;"; }
        }

        public static string RepoRoot
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Marshal.sln")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "marshal-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Starts a built program of the solution under Mono, as its users do; returns its exit code and standard error.</summary>
        public static Tuple<int, string> Start(string program, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            var psi = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(psi))
            {
                process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, error);
            }
        }
    }
}
