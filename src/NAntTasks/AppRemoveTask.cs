/*
 * NAnt task "appremove" that removes an application by running an external executable and logging
 * what it prints. The task attributes become --option arguments, each value wrapped by
 * QuoteArgument. The process runs to completion, and its whole standard output is then logged at
 * Info level.
 */
#region Imports

using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;

#endregion Imports

namespace NAntTasks
{
    [TaskName("appremove")]
    public class AppRemoveTask : NAntTask
    {

        #region Public Instance Properties

        /// <summary>
        /// Optional. When it is empty, no --host argument is passed to the executable.
        /// </summary>
        [TaskAttribute("host")]
        public string host
        {
            get { return _host; }
            set { _host = value; }
        }
        private string _host;

        [TaskAttribute("name", Required = true)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name;

        [TaskAttribute("websitename", Required = true)]
        public string websitename
        {
            get { return _websitename; }
            set { _websitename = value; }
        }
        private string _websitename;

        [TaskAttribute("hostusername")]
        public string hostusername
        {
            get { return _hostusername; }
            set { _hostusername = value; }
        }
        private string _hostusername;

        [TaskAttribute("hostpassword")]
        public string hostpassword
        {
            get { return _hostpassword; }
            set { _hostpassword = value; }
        }
        private string _hostpassword;

        /// <summary>
        /// Path of the program to run. It is started directly, without the shell.
        /// </summary>
        [TaskAttribute("executable", Required = true)]
        public string executable
        {
            get { return _executable; }
            set { _executable = value; }
        }
        private string _executable;

        #endregion Public Instance Properties

        #region Override implementation of Task

        /// <summary>
        /// Runs the task.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(executable);

            // Each option is appended only when it is set. For example, a name of "api" adds `
            // --name "api" `.
            StringBuilder arguments = new StringBuilder();
            if (!string.IsNullOrEmpty(host)) arguments.Append(String.Format(" --host {0} ", QuoteArgument(host)));
            if (!string.IsNullOrEmpty(name)) arguments.Append(String.Format(" --name {0} ", QuoteArgument(name)));
            if (!string.IsNullOrEmpty(websitename)) arguments.Append(String.Format(" --websitename {0} ", QuoteArgument(websitename)));
            if (!string.IsNullOrEmpty(hostusername)) arguments.Append(String.Format(" --hostusername {0} ", QuoteArgument(hostusername)));
            if (!string.IsNullOrEmpty(hostpassword)) arguments.Append(String.Format(" --hostpassword {0} ", QuoteArgument(hostpassword)));
            process.StartInfo.Arguments = arguments.ToString();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();

            // All of standard output is read before WaitForExit, so a full output pipe cannot
            // block the child while this task waits for it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // The captured output is logged once, after the process has exited.
            Log(Level.Info, output);
            if (process.ExitCode != 0)
                throw new BuildException(String.Format("{0} exited with code {1}", executable, process.ExitCode), Location);


        }

        /// <summary>
        /// Wraps a value in quotes so that it is passed to the executable as a single argument.
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            // Follows Windows command-line parsing: backslashes right before a quote are doubled
            // and the quote itself is escaped, so a"b becomes a\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote, so C:\dir\
            // ends up as "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
        #endregion Override implementation of Task
    }
}
