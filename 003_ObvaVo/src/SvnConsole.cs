using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ObvaVo
{
    /// <summary>
    /// Runs the Subversion command line client (svn, found on the PATH) and hands its output on,
    /// one line at a time.
    /// </summary>
    public static class SvnConsole
    {
        private const string SvnApplication = "svn";

        /// <summary>
        /// True when the svn client can be started.
        /// </summary>
        public static bool IsSupported()
        {
            try
            {
                return SendCommand("--version --quiet", null, null);
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs "svn arguments"; each line of its output goes to output, each line of its errors to
        /// error. True when svn ends with exit code 0.
        /// </summary>
        public static bool SendCommand(string arguments, Action<string> output, Action<string> error)
        {
            ProcessStartInfo info = new ProcessStartInfo(SvnApplication, "--non-interactive " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (Process svn = Process.Start(info))
            {
                Task<string> errors = svn.StandardError.ReadToEndAsync();
                string line;
                while ((line = svn.StandardOutput.ReadLine()) != null)
                {
                    output?.Invoke(line);
                }
                foreach (string errorLine in errors.Result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    error?.Invoke(errorLine);
                }
                svn.WaitForExit();
                return svn.ExitCode == 0;
            }
        }
    }
}
