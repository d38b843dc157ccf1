/*
 * Creates a web application under an existing website by running the configured executable with
 * flags built from the task's attributes. The tool's standard output is then written to the build
 * log. The two authentication settings are kept as strings and always sent. All other values are
 * sent only when non-empty.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;

namespace NAntTasks
{
    /// <summary>
    /// The build file uses this task as &lt;appcreate&gt;. The websitename, name, path and
    /// executable attributes are required.
    /// </summary>
    [TaskName("appcreate")]
    public class AppCreateTask : NAntTask
    {
        private string _host;
        private string _name;
        private string _websitename;
        /// <summary>
        /// Holds the raw enableanonymousauthentication attribute text. It is not parsed as a
        /// boolean, so whatever the build file contains is forwarded verbatim.
        /// </summary>
        private string _virtualAppliationEnableAnonymousAuthentication;
        private string _virtualAppliationEnableBasicAuthentication;
        private string _path;
        private string _apppoolname;
        private string _hostusername;
        private string _hostpassword;
        private string _executable;
        [TaskAttribute("host", Required = false)]
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }
        [TaskAttribute("name", Required = true)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        [TaskAttribute("websitename", Required = true)]
        public string WebsiteName
        {
            get { return _websitename; }
            set { _websitename = value; }
        }
        [TaskAttribute("enableanonymousauthentication", Required = false)]
        public string EnableAnonymousAuthentication
        {
            get { return _virtualAppliationEnableAnonymousAuthentication; }
            set { _virtualAppliationEnableAnonymousAuthentication = value; }
        }

        [TaskAttribute("enablebasicauthentication", Required = false)]
        public string EnableBasicAuthentication
        {
            get { return _virtualAppliationEnableBasicAuthentication; }
            set { _virtualAppliationEnableBasicAuthentication = value; }
        }
        [TaskAttribute("path", Required = true)]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        [TaskAttribute("apppoolname", Required = false)]
        public string AppPoolName
        {
            get { return _apppoolname; }
            set { _apppoolname = value; }
        }

        [TaskAttribute("hostusername", Required = false)]
        public string HostUsername
        {
            get { return _hostusername; }
            set { _hostusername = value; }
        }

        [TaskAttribute("hostpassword", Required = false)]
        public string HostPassword
        {
            get { return _hostpassword; }
            set { _hostpassword = value; }
        }

        [TaskAttribute("executable", Required = true)]
        public string Executable
        {
            get { return _executable; }
            set { _executable = value; }
        }      
        /// <summary>
        /// The arguments are built in a fixed order: host, name, website, path, the two
        /// authentication switches, pool, then credentials. Unlike the create tasks for websites
        /// and FTP sites, this one does not log the argument line before running the tool.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(Executable);

            StringBuilder arguments = new StringBuilder();
            if (!String.IsNullOrEmpty(Host)) arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(Host)));
            if (!String.IsNullOrEmpty(Name)) arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(Name)));
            if (!String.IsNullOrEmpty(WebsiteName)) arguments.Append(String.Format(" --websitename {0} ", AppRemoveTask.QuoteArgument(WebsiteName)));
            if (!String.IsNullOrEmpty(Path)) arguments.Append(String.Format(" --path {0} ", AppRemoveTask.QuoteArgument(Path)));
            // This flag is always appended. When the attribute is omitted, the value is null and
            // String.Format renders it as empty, giving " --enableanonymousauthentication
            // --enablebasicauthentication ... ". The flag is then directly followed by the next
            // flag instead of a value.
            arguments.Append(String.Format(" --enableanonymousauthentication {0} ", this.EnableAnonymousAuthentication));
            arguments.Append(String.Format(" --enablebasicauthentication {0} ", this.EnableBasicAuthentication));
            // The pool flag is added only when a pool name is given.
            if (!String.IsNullOrEmpty(AppPoolName)) arguments.Append(String.Format(" --apppoolname {0} ", AppRemoveTask.QuoteArgument(AppPoolName)));
            if (!String.IsNullOrEmpty(HostUsername)) arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(HostUsername)));
            if (!String.IsNullOrEmpty(HostPassword)) arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(HostPassword)));
            process.StartInfo.Arguments = arguments.ToString();

            process.StartInfo.RedirectStandardOutput = true;
            // Shell execution must be off for the redirected output stream to be available.
            process.StartInfo.UseShellExecute = false;

            process.Start();
            string console_result = "";
            // The loop normally runs once, because ReadToEnd waits until the tool closes its
            // output.
            do
            {
                console_result += process.StandardOutput.ReadToEnd();
            } while (!process.HasExited);
            // Only the tool's stdout reaches the log; stderr is not redirected.
            Log(Level.Info, console_result);
            if (process.ExitCode != 0)
                throw new BuildException(String.Format("{0} exited with code {1}", Executable, process.ExitCode), Location);
        }


    }
}
