/*
 * Builds a command line from the task's attributes, runs the configured executable with it, and
 * copies the tool's standard output into the build log at Info level. NAnt fills the properties
 * from the build file before ExecuteTask runs, and each non-empty value becomes a " --flag value "
 * pair.
 */
using System;
using System.Diagnostics;
using System.Text;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;


namespace NAntTasks 
{
    /// <summary>
    /// Remove WebSite task implementation
    /// </summary>
    [TaskName("websiteremove")]
    public class WebSiteRemoveTaskIIS7 : NAntTask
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

        [TaskAttribute("hostusername",Required= false)]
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
        /// Only values that are set are passed, so with host and credentials omitted the tool
        /// receives just ' --name "X" '. The output text reaches the log, and a nonzero exit code
        /// then fails the task.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(executable);

            StringBuilder arguments = new StringBuilder();
            // Values are quoted and inserted between single spaces.
            if (!String.IsNullOrEmpty(host)) arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(host)));
            if (!String.IsNullOrEmpty(name)) arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(name)));
            if (!String.IsNullOrEmpty(hostusername)) arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(hostusername)));
            if (!String.IsNullOrEmpty(hostpassword)) arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(hostpassword)));
            process.StartInfo.Arguments = arguments.ToString();

            process.StartInfo.RedirectStandardOutput = true;
            // Standard output can only be redirected when UseShellExecute is false; otherwise
            // Start throws.
            process.StartInfo.UseShellExecute = false;

            process.Start();
            string console_result = "";
            // ReadToEnd blocks until the tool closes its output, so the body normally runs once,
            // and the tool's output is drained while it is still running.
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
