/*
 * Removes an application pool by starting the configured executable with " --flag value " pairs
 * built from the task's attributes. Whatever the tool prints to standard output is then copied to
 * the build log.
 */
using System;
using System.Diagnostics;
using System.Text;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;

namespace NAntTasks
{
    [TaskName("apppoolremove")]
    public class AppPoolRemoveTask : NAntTask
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
        /// Host and credentials are optional and are passed only when non-empty. The required name
        /// is always passed, because NAnt rejects the task when it is missing. The argument line
        /// itself is not logged.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(executable);

            StringBuilder arguments = new StringBuilder();
            if (!String.IsNullOrEmpty(host)) arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(host)));
            if (!String.IsNullOrEmpty(name)) arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(name)));
            if (!String.IsNullOrEmpty(hostusername)) arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(hostusername)));
            // The password goes to the tool as a plain command-line argument.
            if (!String.IsNullOrEmpty(hostpassword)) arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(hostpassword)));
            process.StartInfo.Arguments = arguments.ToString();

            process.StartInfo.RedirectStandardOutput = true;
            // Shell execution must be off for the standard-output redirect to be accepted by
            // Process.Start.
            process.StartInfo.UseShellExecute = false;

            process.Start();
            string console_result = "";
            // ReadToEnd returns only when the tool closes its output, so in the usual case the
            // loop runs once. The result is logged at Info level even when it is empty.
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
