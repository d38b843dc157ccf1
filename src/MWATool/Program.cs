/*
 * The command-line tool that the NAnt tasks start. Its copies are named after the tasks, and the
 * file name picks the MWAMethods call: websitecreate.exe creates a web site, and so on. It reads
 * the " --flag value " pairs that the task sends and prints what MWAMethods prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NAntTasks
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Flag names are compared without regard to case, since the FTP task writes some in
            // camel case. A flag followed directly by another flag has an empty value.
            var flags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--"))
                    flags[args[i].Substring(2)] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
            }
            Func<string, string> flag = name => flags.TryGetValue(name, out string value) ? value : null;
            // An absent or empty switch means false.
            Func<string, bool> switchOn = name => !string.IsNullOrEmpty(flag(name)) && bool.Parse(flag(name));

            string host = flag("host"), name = flag("name"), hostusername = flag("hostusername"), hostpassword = flag("hostpassword");
            switch (Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLower())
            {
                case "websitecreate":
                    MWAMethods.CreateWebSite(host, name, flag("path"), switchOn("enableanonymousauthentication"), switchOn("enablebasicauthentication"),
                        flag("serverautostart"), flag("apppoolname"), flag("bindings"), hostusername, hostpassword);
                    break;
                case "websiteremove":
                    MWAMethods.RemoveWebSite(host, name, hostusername, hostpassword);
                    break;
                case "appcreate":
                    MWAMethods.CreateApplication(host, flag("websitename"), name, flag("path"), switchOn("enableanonymousauthentication"),
                        switchOn("enablebasicauthentication"), flag("apppoolname"), hostusername, hostpassword);
                    break;
                case "appremove":
                    MWAMethods.RemoveApplication(host, flag("websitename"), name, hostusername, hostpassword);
                    break;
                case "apppoolcreate":
                    MWAMethods.CreateAppPool(host, name, flag("managedruntimeversion"), flag("managedpipelinemode"), flag("autostart"),
                        flag("identitytype"), flag("processmodelusername"), flag("processmodelpassword"), hostusername, hostpassword);
                    break;
                case "apppoolremove":
                    MWAMethods.RemoveAppPool(host, name, hostusername, hostpassword);
                    break;
                case "ftpsitecreate":
                    MWAMethods.CreateFTPSite(host, name, int.Parse(flag("port")), switchOn("anonymousAuthentication"), switchOn("basicAuthentication"),
                        flag("path"), flag("apppoolname"), flag("accessType"), flag("users"), flag("permissions"),
                        flag("sslControlChannelPolicy"), flag("sslDataChannelPolicy"), hostusername, hostpassword);
                    break;
                case "ftpsiteremove":
                    MWAMethods.RemoveFTPSite(host, name, hostusername, hostpassword);
                    break;
                default:
                    Console.WriteLine("Run this tool under one of the names websitecreate, websiteremove, appcreate, appremove, apppoolcreate, apppoolremove, ftpsitecreate, ftpsiteremove");
                    return 1;
            }
            return 0;
        }
    }
}
