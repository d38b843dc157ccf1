/*
 * Assembles " --flag value " pairs from the set attributes, starts the configured executable with
 * them, and writes everything the tool prints to the build log. NAnt assigns the attribute
 * properties before calling ExecuteTask, which is the only method with logic.
 */
using System;
using System.Diagnostics;
using System.Text;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAntTasks;


namespace ClassLibrary1
{
    /// <summary>
    /// Remove FTP task implementation
    /// </summary>
    [TaskName("ftpsiteremove")]
    class RemoveFTPSite : NAntTask
    {
        private string _host;
        private string _name;
        private string _hostusername;
        private string _hostpassword;
        private string _executable;

        [TaskAttribute("host", Required = false)]
        public string host
        {
            get { return _host; }
            set { _host = value; }
        }
        [TaskAttribute("name", Required = true)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [TaskAttribute("hostusername", Required = false)]
        public string hostusername
        {
            get { return _hostusername; }
            set { _hostusername = value; }
        }

        [TaskAttribute("hostpassword", Required = false)]
        public string hostpassword
        {
            get { return _hostpassword; }
            set { _hostpassword = value; }
        }

        [TaskAttribute("executable", Required = true)]
        public string executable
        {
            get { return _executable; }
            set { _executable = value; }
        }

        /// <summary>
        /// Unlike the create tasks, this one logs nothing before the tool runs, so the argument
        /// line is not echoed. The tool's output is logged, and a nonzero exit code then fails
        /// the task.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(executable);

            StringBuilder arguments = new StringBuilder();
            // An empty or omitted host leaves the flag out entirely rather than passing an empty
            // value.
            if (!String.IsNullOrEmpty(host)) arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(host)));
            if (!String.IsNullOrEmpty(name)) arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(name)));
            if (!String.IsNullOrEmpty(hostusername)) arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(hostusername)));
            if (!String.IsNullOrEmpty(hostpassword)) arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(hostpassword)));
            process.StartInfo.Arguments = arguments.ToString();

            process.StartInfo.RedirectStandardOutput = true;
            // Turning off shell execution is required for the redirect set on the line above to
            // take effect.
            process.StartInfo.UseShellExecute = false;

            process.Start();
            string console_result = "";
            // The first ReadToEnd returns only after the tool closes its output stream. By then
            // the process has usually exited, so the text is gathered in a single pass.
            do
            {
                console_result += process.StandardOutput.ReadToEnd();
            } while (!process.HasExited);
            Log(Level.Info, console_result);
            if (process.ExitCode != 0)
                throw new BuildException(String.Format("{0} exited with code {1}", executable, process.ExitCode), Location);
        }

    }
}
