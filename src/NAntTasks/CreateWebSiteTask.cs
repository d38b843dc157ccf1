/*
 * Creates an IIS website by running the configured executable with " --flag value " pairs built
 * from the task's attributes. It logs the argument line with the password masked, then logs
 * whatever the tool prints to standard output. Both authentication switches are always sent as
 * True or False. The remaining values are sent only when non-empty. NAnt sets every property
 * before calling ExecuteTask.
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
    [TaskName("websitecreate")]
    public class CreateWebSiteTask : NAntTask
    {
        private string _host;
        private string _name;
        private string _path;
        /// <summary>
        /// Defaults to false when the attribute is omitted, and is sent as False in that case
        /// rather than left out.
        /// </summary>
        private bool _virtualDirEnableAnonymousAuthentication;
        private bool _virtualDirEnableBasicAuthentication;
        private string _serverautostart;
        private string _apppoolname;
        /// <summary>
        /// Forwarded as one quoted argument.
        /// </summary>
        private string _bindings;
        private string _executable;
        private string _hostusername;
        private string _hostpassword;
        #region Public Properties

        [TaskAttribute("host", Required = false)]
        public string Host {
            get { return _host; }
            set { _host = value; }
        }
        [TaskAttribute("name", Required = true)]
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        [TaskAttribute("path", Required = true)]
        public string Path {
            get { return _path; }
            set { _path = value; }
        }
        [TaskAttribute("enableanonymousauthentication", Required = false)]
        public bool EnableAnonymousAuthentication {
            get { return _virtualDirEnableAnonymousAuthentication; }
            set { _virtualDirEnableAnonymousAuthentication = value; }
        }

        [TaskAttribute("enablebasicauthentication", Required = false)]
        public bool EnableBasicAuthentication {
            get { return _virtualDirEnableBasicAuthentication; }
            set { _virtualDirEnableBasicAuthentication = value; }
        }
        [TaskAttribute("serverautostart", Required = false)]
        public string ServerAutoStart {
            get { return _serverautostart; }
            set { _serverautostart = value; }
        }


        [TaskAttribute("apppoolname", Required = false)]
        public string AppPoolName {
            get { return _apppoolname; }
            set { _apppoolname = value; }
        }
        [TaskAttribute("bindings", Required = false)]
        public string Bindings {
            get { return _bindings; }
            set { _bindings = value; }
        }


        [TaskAttribute("executable", Required = true)]
        public string Executable {
            get { return _executable; }
            set { _executable = value; }
        }
        [TaskAttribute("hostusername", Required = false)]
        public string HostUsername {
            get { return _hostusername; }
            set { _hostusername = value; }
        }
        /// <summary>
        /// Marked required, so NAnt refuses to run the task unless hostpassword is given in the
        /// build file.
        /// </summary>
        [TaskAttribute("hostpassword", Required = true)]
        public string HostPassword {
            get { return _hostpassword; }
            set { _hostpassword = value; }
        }

        #endregion

        #region Methods

      
        /// <summary>
        /// Logging happens before Start, so the masked argument line precedes the tool's output in
        /// the build log. A nonzero exit code fails the task after the output is logged.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(Executable);

            StringBuilder arguments = new StringBuilder();
            if (!String.IsNullOrEmpty(Host)) arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(Host)));
            if (!String.IsNullOrEmpty(Name)) arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(Name)));
            if (!String.IsNullOrEmpty(Path)) arguments.Append(String.Format(" --path {0} ", AppRemoveTask.QuoteArgument(Path)));
            // Booleans always appear, formatted as "True" or "False", e.g. "
            // --enableanonymousauthentication False " when the attribute is omitted.
            arguments.Append(String.Format(" --enableanonymousauthentication {0} ", this.EnableAnonymousAuthentication));
            arguments.Append(String.Format(" --enablebasicauthentication {0} ", this.EnableBasicAuthentication));
            // The serverautostart value is a string, so any text given is passed through
            // unchanged.
            if (!String.IsNullOrEmpty(ServerAutoStart)) arguments.Append(String.Format(" --serverautostart {0} ", AppRemoveTask.QuoteArgument(ServerAutoStart)));
            if (!String.IsNullOrEmpty(AppPoolName)) arguments.Append(String.Format(" --apppoolname {0} ", AppRemoveTask.QuoteArgument(AppPoolName)));
            if (!String.IsNullOrEmpty(Bindings)) arguments.Append(String.Format(" --bindings {0} ", AppRemoveTask.QuoteArgument(Bindings)));
            if (!String.IsNullOrEmpty(HostUsername)) arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(HostUsername)));
            if (!String.IsNullOrEmpty(HostPassword)) arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(HostPassword)));
            // The quoted password is masked first, escaped quotes and all; then every occurrence of
            // the password text in the line is replaced by eight asterisks.
            // For example, password "web" and name "website" would log ' --name "********site" '.
            // The unmasked string is what the tool receives.
            Log(Level.Info, String.IsNullOrEmpty(HostPassword) ? arguments.ToString() : arguments.ToString().Replace(AppRemoveTask.QuoteArgument(HostPassword), "\"********\"").Replace(HostPassword, "********"));
            process.StartInfo.Arguments = arguments.ToString();

            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;

            // The tool starts only after the masked argument line has been written to the log.
            process.Start();
            string console_result = "";
            // ReadToEnd blocks until the tool closes its output, so the text is usually gathered
            // in a single pass.
            do
            {
                console_result += process.StandardOutput.ReadToEnd();
            } while (!process.HasExited);
            Log(Level.Info, console_result);
            if (process.ExitCode != 0)
                throw new BuildException(String.Format("{0} exited with code {1}", Executable, process.ExitCode), Location);

        }
        #endregion
    }
}
