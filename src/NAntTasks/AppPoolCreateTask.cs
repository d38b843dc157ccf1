/*
 * Builds a command line from the task's settings, starts the configured helper program to create a
 * web server application pool, and logs both the arguments and the program's output. NAnt fills
 * the attribute-bound properties from the build file before calling ExecuteTask. The password
 * values are masked only in the logged copy of the arguments.
 */
using System;
using System.Linq;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using NAnt.Core.Tasks;
using System.Diagnostics;
namespace NAntTasks
{
    /// <summary>
    /// The build file uses this class as an apppoolcreate element, and each property below is
    /// filled from the XML attribute named on it.
    /// </summary>
    [TaskName("apppoolcreate")]
    public class AppPoolCreateTask : NAntTask
    {
        [TaskAttribute("host")]
        public string Host { get; set; }

        [TaskAttribute("name", Required = true)]
        public string Name { get; set; }

        [TaskAttribute("managedruntimeversion")]
        public string ManagedRuntimeVersion { get; set; }

        [TaskAttribute("managedpipelinemode")]
        public string ManagedPipelineMode { get; set; }

        [TaskAttribute("autostart")]
        public string AutoStart { get; set; }

        [TaskAttribute("identitytype")]
        public string IdentityType { get; set; }

        [TaskAttribute("processmodelusername")]
        public string ProcessModelUsername { get; set; }

        [TaskAttribute("processmodelpassword")]
        public string ProcessModelPassword { get; set; }

        [TaskAttribute("hostusername")]
        public string HostUsername { get; set; }

        [TaskAttribute("hostpassword")]
        public string HostPassword { get; set; }  

        /// <summary>
        /// The helper program to start, resolved by ProcessStartInfo.
        /// </summary>
        [TaskAttribute("executable", Required = true)]
        public String Executable { get; set; }

        protected override void ExecuteTask()
        {   
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(Executable);
            // Each non-empty setting adds a segment of the form " --flag value " with a space on
            // each side. Values are quoted, so a value containing spaces reaches the program as one
            // argument.
            StringBuilder arguments = new StringBuilder();
            if (!String.IsNullOrEmpty(Host))
                arguments.Append(String.Format(" --host {0} ", AppRemoveTask.QuoteArgument(Host)));
            // Name is marked Required, so this segment is normally always present.
            if (!String.IsNullOrEmpty(Name))
                arguments.Append(String.Format(" --name {0} ", AppRemoveTask.QuoteArgument(Name)));
            if (!String.IsNullOrEmpty(ManagedRuntimeVersion))
                arguments.Append(String.Format(" --managedruntimeversion {0} ", AppRemoveTask.QuoteArgument(ManagedRuntimeVersion)));
            if (!String.IsNullOrEmpty(ManagedPipelineMode))
                arguments.Append(String.Format(" --managedpipelinemode {0} ", AppRemoveTask.QuoteArgument(ManagedPipelineMode)));
            if (!String.IsNullOrEmpty(AutoStart))
                arguments.Append(String.Format(" --autostart {0} ", AppRemoveTask.QuoteArgument(AutoStart)));
            if (!String.IsNullOrEmpty(IdentityType))
                arguments.Append(String.Format(" --identitytype {0} ", AppRemoveTask.QuoteArgument(IdentityType)));
            if (!String.IsNullOrEmpty(ProcessModelUsername))
                arguments.Append(String.Format(" --processmodelusername {0} ", AppRemoveTask.QuoteArgument(ProcessModelUsername)));
            if (!String.IsNullOrEmpty(ProcessModelPassword))
                arguments.Append(String.Format(" --processmodelpassword {0} ", AppRemoveTask.QuoteArgument(ProcessModelPassword)));
            if (!String.IsNullOrEmpty(HostUsername))
                arguments.Append(String.Format(" --hostusername {0} ", AppRemoveTask.QuoteArgument(HostUsername)));
            if (!String.IsNullOrEmpty(HostPassword))
                arguments.Append(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(HostPassword)));

            // Masking swaps the exact padded segment: for example ' --hostpassword "abc" ' becomes '
            // --hostpassword ***** '.
            string loggedArguments = arguments.ToString();
            if (!String.IsNullOrEmpty(ProcessModelPassword))
                loggedArguments = loggedArguments.Replace(String.Format(" --processmodelpassword {0} ", AppRemoveTask.QuoteArgument(ProcessModelPassword)), " --processmodelpassword ***** ");
            if (!String.IsNullOrEmpty(HostPassword))
                loggedArguments = loggedArguments.Replace(String.Format(" --hostpassword {0} ", AppRemoveTask.QuoteArgument(HostPassword)), " --hostpassword ***** ");
            Log(Level.Info, "arguments: {0}", loggedArguments);
            // The arguments are rebuilt from the builder, so the program receives the real,
            // unmasked passwords.
            process.StartInfo.Arguments = arguments.ToString();    
            process.StartInfo.RedirectStandardOutput = true;
            // Standard output can only be redirected when UseShellExecute is false.
            process.StartInfo.UseShellExecute = false;
            process.Start();


            // Reading all output before WaitForExit stops the program from blocking on a full
            // output pipe.
            String returnValue = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The whole output is logged as one Info message after the program exits.
            Log(Level.Info, returnValue);  
            if (process.ExitCode != 0)
                throw new BuildException(String.Format("{0} exited with code {1}", Executable, process.ExitCode), Location);

        }       

    }
}
