/*
 * Builds the argument line for the FTP-site tool from the task's attributes and logs it with the
 * host password masked. It then runs the configured executable and appends the tool's output to
 * the build log. NAnt converts and assigns every attribute before ExecuteTask is called. String
 * values are passed only when non-empty, and boolean switches only when true. The order of the
 * flags follows the order of the checks in ExecuteTask.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;

using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using NAntTasks;


namespace ClassLibrary1
{
    /// <summary>
    /// Create FTPSite Task
    /// </summary>
    [TaskName("ftpsitecreate")]
    class CreateFTPSite : NAntTask
    {
         #region Private Fields

        private string _host;
        private string _name;
        private string _path;
        private string _apppoolname;
        /// <summary>
        /// Booleans default to false when the attribute is omitted, so the matching switch is then
        /// not sent.
        /// </summary>
        private bool _anonymousauthentication;
        private bool _basicauthentication;
        /// <summary>
        /// Required, so NAnt converts the attribute text to an int before the task runs, and a
        /// non-numeric value fails there.
        /// </summary>
        private int _port;
        private string _permissions;
        private string _accesstype;
        private string _users;
        private string _hostusername;
        private string _sslControlChannelPolicy;
        private string _sslDataChannelPolicy;
        private string _hostpassword;
        private string _executable;

        #endregion

        #region Public Properties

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
        [TaskAttribute("anonymousauthentication", Required = false)]
        public bool AnonymousAuthentication
        {
            get { return _anonymousauthentication; }
            set { _anonymousauthentication = value; }
        }
        [TaskAttribute("basicauthentication", Required = false)]
        public bool BasicAuthentication
        {
            get { return _basicauthentication; }
            set { _basicauthentication = value; }
        }
        [TaskAttribute("port", Required = true)]
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        [TaskAttribute("permissions", Required = false)]
        public string Permissions
        {
            get { return _permissions; }
            set { _permissions = value; }
        }
        [TaskAttribute("accesstype", Required = false)]
        public string AccessType
        {
            get { return _accesstype; }
            set { _accesstype = value; }
        }
        [TaskAttribute("users", Required = false)]
        public string Users
        {
            get { return _users; }
            set { _users = value; }
        }
        [TaskAttribute("hostusername", Required = false)]
        public string HostUsername
        {
            get { return _hostusername; }
            set { _hostusername = value; }
        }
        [TaskAttribute("sslcontrolchannelpolicy", Required = false)]
        public string SSLControlChannelPolicy
        {
            get { return _sslControlChannelPolicy; }
            set { _sslControlChannelPolicy = value; }
        }
        /// <summary>
        /// The attribute name is written in camel case, unlike the others, so the build file must
        /// spell it as sslDataChannelPolicy.
        /// </summary>
        [TaskAttribute("sslDataChannelPolicy", Required = false)]
        public string SSLDataChannelPolicy
        {
            get { return _sslDataChannelPolicy; }
            set { _sslDataChannelPolicy = value; }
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
        #endregion

        #region Methods

        /// <summary>
        /// The argument line is logged first, then handed to the tool unchanged, so the log shows
        /// what the tool receives apart from the masked password. Every value is surrounded by
        /// single spaces, and text values are quoted. A tool that exits with a nonzero code fails
        /// the task.
        /// </summary>
        protected override void ExecuteTask()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(Executable);

            StringBuilder arguments = new StringBuilder();
            if (!String.IsNullOrEmpty(Host)) arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(Host)));
            if (!String.IsNullOrEmpty(Name)) arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(Name)));
            if (!String.IsNullOrEmpty(Name)) arguments.Append(String.Format(" --port {0} ", Port));
            // String.Format renders true as "True", so this adds " --anonymousAuthentication True
            // ". A false value omits the switch rather than sending False.
            if (AnonymousAuthentication) arguments.Append(String.Format(" --anonymousAuthentication {0} ", AnonymousAuthentication));
            if (BasicAuthentication) arguments.Append(String.Format(" --basicAuthentication {0} ", BasicAuthentication));
            // Path is required, so this pair is present whenever the task runs with valid
            // attributes.
            if (!String.IsNullOrEmpty(Path)) arguments.Append(String.Format(" --path {0} ", AppRemoveTask.QuoteArgument(Path)));
            if (!String.IsNullOrEmpty(AppPoolName)) arguments.Append(String.Format(" --apppoolname {0} ", AppRemoveTask.QuoteArgument(AppPoolName)));
            if (!String.IsNullOrEmpty(AccessType)) arguments.Append(String.Format(" --accessType {0} ", AppRemoveTask.QuoteArgument(AccessType)));
            if (!String.IsNullOrEmpty(Users)) arguments.Append(String.Format(" --users {0} ", AppRemoveTask.QuoteArgument(Users)));
            if (!String.IsNullOrEmpty(SSLControlChannelPolicy)) arguments.Append(String.Format(" --sslControlChannelPolicy {0} ", AppRemoveTask.QuoteArgument(SSLControlChannelPolicy)));
            if (!String.IsNullOrEmpty(SSLDataChannelPolicy)) arguments.Append(String.Format(" --sslDataChannelPolicy {0} ", AppRemoveTask.QuoteArgument(SSLDataChannelPolicy)));
            if (!String.IsNullOrEmpty(Permissions)) arguments.Append(String.Format(" --permissions {0} ", AppRemoveTask.QuoteArgument(Permissions)));
            if (!String.IsNullOrEmpty(HostUsername)) arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(HostUsername)));
            if (!String.IsNullOrEmpty(HostPassword)) arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(HostPassword)));

            // The quoted password is masked first, escaped quotes and all; then Replace masks every
            // occurrence of the password text, not only the flag's value. For
            // example, with password "abc" and name "abcsite" the log shows ' --name "********site"
            // '. When no password is set, the line is logged as built.
            Log(Level.Info, String.IsNullOrEmpty(HostPassword) ? arguments.ToString() : arguments.ToString().Replace(AppRemoveTask.QuoteArgument(HostPassword), "\"********\"").Replace(HostPassword, "********"));
            process.StartInfo.Arguments = arguments.ToString();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;

            // The process is started only after the masked line has been logged, so that log entry
            // appears before any tool output.
            process.Start();
            string console_result = "";
            // ReadToEnd waits for the tool to close its output, so the loop body normally runs
            // once and collects all the text.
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
