/*
 * Static helpers that open a ServerManager, on the local machine or on a remote host under
 * supplied credentials, and then create, remove, test or count IIS web sites, applications,
 * application pools and FTP sites. Most public operations come as two overloads: one takes a host
 * and credentials, connects through ConnectServerManager and forwards to the other, which works on
 * a ServerManager that is already open. The ServerManager overloads stage their edits on that
 * object and end with CommitChanges, so the server configuration does not change until that call.
 * Web site binding strings are parsed into BindingInfo records by GetBindings, and colon-separated
 * hex certificate hashes are turned into bytes by CertHashStringToByteArray.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Web.Administration;
using Fenlalio.Practices.Common.Interop;

#endregion Imports

namespace NAntTasks
{
    public class MWAMethods
    {
        /// <summary>
        /// One parsed binding entry. The constructor starts every field as an empty string rather
        /// than null, and GetBindings then sets all three.
        /// </summary>
        private class BindingInfo
        {
            /// <summary>
            /// Either "http" or "https", as GetBindings assigns it. CreateWebSite picks its branch
            /// from this value.
            /// </summary>
            public string protocol;
            /// <summary>
            /// The IIS bindingInformation text, such as "*:80:". It is handed to ServerManager
            /// unchanged.
            /// </summary>
            public string iisBinding;
            /// <summary>
            /// The certificate hash as colon-separated hex. It is empty for http entries.
            /// </summary>
            public string certificateHash;

            public BindingInfo()
            {
                protocol = "";
                iisBinding = "";
                certificateHash = "";
            }
        }

        /// <summary>
        /// COM security values that Logon passes to CoInitializeSecurity: the authentication level,
        /// the impersonation level and the capability flag their names give.
        /// </summary>
        private const uint RPC_C_AUTHN_LEVEL_PKT_PRIVACY = 6;
        private const uint RPC_C_IMP_LEVEL_IMPERSONATE = 3;
        private const uint EOAC_DYNAMIC_CLOAKING = 0x40;
        /// <summary>
        /// What CoInitializeSecurity returns when the process's COM security is already set.
        /// </summary>
        private const uint RPC_E_TOO_LATE = 0x80010119;

        /// <summary>
        /// P/Invoke declaration returning an HRESULT. Logon treats zero and RPC_E_TOO_LATE as
        /// success and any other value as failure.
        /// </summary>
        [DllImport("OLE32.DLL", EntryPoint = "CoInitializeSecurity")]
        private static extern uint CoInitializeSecurity(IntPtr securityDescriptor,
                                                        Int32 cAuth,
                                                        IntPtr asAuthSvc,
                                                        IntPtr reserved,
                                                        uint AuthLevel,
                                                        uint ImpLevel,
                                                        IntPtr pAuthList,
                                                        uint Capabilities,
                                                        IntPtr reserved3);

        #region Methods
        /// <summary>
        /// Connects with the given host and credentials, where an empty host means the local
        /// machine, then forwards to the ServerManager overload.
        /// </summary>
        public static void CreateApplication(string host, string websitename, string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string apppoolname, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.CreateApplication(serverManager, websitename, name, path, enableanonymousauthentication,
                enablebasicauthentication, apppoolname);
        }

        /// <summary>
        /// Adds the application at "/name" under the site unless it already exists. An existing
        /// application keeps its physical path, but the pool and both authentication flags are
        /// applied in either case before a single commit.
        /// </summary>
        public static void CreateApplication(ServerManager serverManager, string websitename, string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string apppoolname)
        {
            if (!ExistsApplication(serverManager, websitename, name))
            {
                // The path is site-relative, so a name of "api" becomes "/api", mapped to the
                // physical folder in path.
                serverManager.Sites[websitename].Applications.Add(String.Format("/{0}", name), path);
                Console.WriteLine("VDir {0} has been created in the WebSite {1}", name, websitename);
            }
            else
            {
                Console.WriteLine("VDir {0} in the WebSite {1} already exists", name, websitename);
                Console.WriteLine("If you wish to change the path please remove this VDir manually", name, websitename);
            }

            // An empty pool name leaves the application's pool setting untouched.
            if (!string.IsNullOrEmpty(apppoolname))
            {
                // The application is looked up again here because it may have just been created or
                // may have existed before.
                serverManager.Sites[websitename].Applications[String.Format("/{0}", name)].ApplicationPoolName = apppoolname;
                Console.WriteLine("VDir {0}, Property ApplicationPoolName has been set with the value {1}", name, apppoolname);
            }

            // Authentication is written as location-scoped sections in applicationHost
            // configuration. The location path is "site/app", for example "Default Web Site/api",
            // so the setting affects only that application.
            Configuration config = serverManager.GetApplicationHostConfiguration();

            ConfigurationSection section = config.GetSection(
                    "system.webServer/security/authentication/anonymousAuthentication",
                    websitename + "/" + name);
            section["enabled"] = enableanonymousauthentication;
            ConfigurationSection basicsection = config.GetSection(
                    "system.webServer/security/authentication/basicAuthentication",
                    websitename + "/" + name);
            basicsection["enabled"] = enablebasicauthentication;

            Console.WriteLine("EnableAnonymousAuthentication was set to {0}", enableanonymousauthentication);
            Console.WriteLine("EnableBasicAuthentication was set to {0}", enablebasicauthentication);

            // One commit writes the new application, its pool and both authentication settings
            // together.
            serverManager.CommitChanges();
            Console.WriteLine("Commited Application Changes");
        }

        public static void CreateAppPool(string host, string name, string managedruntimeversion, string managedpipelinemode, string autostart, string identitytype, string processmodelusername, string processmodelpassword, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.CreateAppPool(serverManager, name, managedruntimeversion, managedpipelinemode, autostart, identitytype, processmodelusername, processmodelpassword);
        }

        /// <summary>
        /// Creates the pool if it is missing, otherwise updates it. Any setting whose argument is
        /// null or empty is left as it is.
        /// </summary>
        public static void CreateAppPool(ServerManager serverManager, string name, string managedruntimeversion, string managedpipelinemode, string autostart, string identitytype, string processmodelusername, string processmodelpassword)
        {
            if (!ExistsAppPool(serverManager, name))
            {
                serverManager.ApplicationPools.Add(name);
                Console.WriteLine("Created AppPool {0}", name);
            }
            else
            {
                Console.WriteLine("AppPool {0} already exists. Updating configurations...", name);
            }

            ApplicationPool appPool = serverManager.ApplicationPools[name];

            // Accepts either the runtime version text itself or the aliases v_2_0, v_3_5 and v_4_0
            // in any case. For example "V_4_0" becomes "v4.0", while other text such as "v4.0"
            // passes through unchanged.
            if (!string.IsNullOrEmpty(managedruntimeversion))
            {
                switch (managedruntimeversion.ToLower())
                {
                    case "v_2_0":
                        managedruntimeversion = "v2.0";
                        break;
                    case "v_3_5":
                        managedruntimeversion = "v3.5";
                        break;
                    case "v_4_0":
                        managedruntimeversion = "v4.0";
                        break;
                }

                appPool.ManagedRuntimeVersion = managedruntimeversion;
                Console.WriteLine("AppPool {0}, Property ManagedRuntimeVersion has been set with the value {1}", name, managedruntimeversion);
            }

            if (!string.IsNullOrEmpty(managedpipelinemode))
            {
                // Matches "integrated" or "classic" in any case. Any other value leaves the
                // pipeline mode unchanged but is still logged.
                switch (managedpipelinemode.ToLower())
                {
                    case "integrated":
                        appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                        break;
                    case "classic":
                        appPool.ManagedPipelineMode = ManagedPipelineMode.Classic;
                        break;
                }
                Console.WriteLine("AppPool {0}, Property ManagedPipelineMode has been set with the value {1}", name, managedpipelinemode);
            }

            if (!string.IsNullOrEmpty(autostart))
            {
                // Only the exact lowercase strings "true" and "false" are accepted. Anything else
                // throws before CommitChanges, so none of the edits staged on this ServerManager
                // are written.
                switch (autostart)
                {
                    case "true":
                        appPool.AutoStart = true;
                        break;
                    case "false":
                        appPool.AutoStart = false;
                        break;
                    default:
                        throw new Exception("autostart value must be true or false");
                }
                Console.WriteLine("AppPool {0}, Property AutoStart has been set with the value {1}", name, autostart);
            }

            // An identity type that matches none of these cases leaves IdentityType unchanged.
            if (!string.IsNullOrEmpty(identitytype))
            {
                switch (identitytype.ToLower())
                {
                    case "localservice":
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalService;
                        break;
                    case "localsystem":
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                        break;
                    case "networkservice":
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.NetworkService;
                        break;
                    case "specificuser":
                        appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                        break;
                }
                Console.WriteLine("AppPool {0}, Property IdentityType has been set with the value {1}", name, identitytype);
                // Credentials are applied only for SpecificUser, compared without regard to case.
                // A null username throws before the commit, while an empty string is accepted.
                if (string.Equals(identitytype, "SpecificUser", StringComparison.OrdinalIgnoreCase))
                {
                    if (processmodelusername == null)
                    {
                        throw new Exception("No processmodeluser supplied! processmodeluser must be supplied when identitytype is SpecificUser");
                    }
                    appPool.ProcessModel.UserName = processmodelusername;
                    appPool.ProcessModel.Password = processmodelpassword;
                }
            }

            // All pool settings staged above are written in this one commit.
            serverManager.CommitChanges();


        }

        public static void CreateFTPSite(string host, string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.CreateFTPSite(serverManager, name, port, enableAnonymousAuthentication,
                enableBasicAuthentication, path, appPoolName, accessType, users, permissions, sslControlChannelPolicy, sslDataChannelPolicy);
        }

        /// <summary>
        /// Always adds a new site, with no existence check. Sites.Add with a port creates a binding
        /// for that port, which is replaced below by an FTP binding.
        /// </summary>
        public static void CreateFTPSite(ServerManager serverManager, string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy)
        {
            Site siteToBeCreated = serverManager.Sites.Add(name, path, port);
            // Only the first binding is removed, and the loop leaves at once. Going on enumerating
            // a collection after removing from it is not allowed, and Sites.Add has created just
            // that one binding.
            foreach (Binding binding in siteToBeCreated.Bindings)
            {
                siteToBeCreated.Bindings.Remove(binding);
                break;
            }
            // For port 21 the binding information is "*:21:": all addresses, port 21 and no host
            // name.
            siteToBeCreated.Bindings.Add("*:" + port + ":", "ftp");

            // FTP authentication is set on the site's own ftpServer element, not through a
            // location-scoped section.
            ConfigurationElement ftpServerElement = siteToBeCreated.GetChildElement("ftpServer");
            ConfigurationElement securityElement = ftpServerElement.GetChildElement("security");
            ConfigurationElement authenticationElement = securityElement.GetChildElement("authentication");
            ConfigurationElement anonymousAuthenticationObjectsElement = authenticationElement.GetChildElement("anonymousAuthentication");
            anonymousAuthenticationObjectsElement["enabled"] = enableAnonymousAuthentication;
            ConfigurationElement basicAuthenticationObjectsElement = authenticationElement.GetChildElement("basicAuthentication");
            basicAuthenticationObjectsElement["enabled"] = enableBasicAuthentication;

            Configuration config = serverManager.GetApplicationHostConfiguration();
            // Authorization rules go in the system.ftpServer/security/authorization section,
            // scoped to the new site's name.
            ConfigurationSection authorizationSection = config.GetSection(
                    "system.ftpServer/security/authorization", siteToBeCreated.Name);
            ConfigurationElementCollection authorizationCollection = authorizationSection.GetCollection();
            // users is a comma-separated list. Each entry gets its own allow rule with the same
            // accessType and permissions, so "userA,userB" produces two rules, and no users none.
            string[] usersArray = String.IsNullOrEmpty(users) ? new string[0] : users.Split(',');
            foreach (string user in usersArray)
            {
                ConfigurationElement addAllowUserElement = authorizationCollection.CreateElement();
                addAllowUserElement["accessType"] = accessType;
                addAllowUserElement["users"] = user;
                addAllowUserElement["permissions"] = permissions;
                authorizationCollection.Add(addAllowUserElement);
            }

            // SSL policies are written only when at least one is given, and then only for the four
            // control/data pairs listed. Any other pair throws before the commit.
            if(!string.IsNullOrEmpty(sslDataChannelPolicy) || !string.IsNullOrEmpty(sslControlChannelPolicy))
            {
                sslControlChannelPolicy = sslControlChannelPolicy ?? "";
                sslDataChannelPolicy = sslDataChannelPolicy ?? "";
                if (
                       (
                        sslControlChannelPolicy.Equals("SslAllow")
                        && sslDataChannelPolicy.Equals("SslAllow")
                       )
                       ||
                       (
                        sslControlChannelPolicy.Equals("SslRequireCredentialsOnly")
                        && sslDataChannelPolicy.Equals("SslAllow")
                       )
                       ||
                       (
                        sslControlChannelPolicy.Equals("SslRequireCredentialsOnly")
                        && sslDataChannelPolicy.Equals("SslRequire")
                       )
                       ||
                       (
                        sslControlChannelPolicy.Equals("SslRequire")
                        && sslDataChannelPolicy.Equals("SslRequire")
                       )
                   )
                {
                    ConfigurationElement sslElement = securityElement.GetChildElement("ssl");
                    sslElement["controlChannelPolicy"] = sslControlChannelPolicy;
                    sslElement["dataChannelPolicy"] = sslDataChannelPolicy;
                }
                else
                    throw new Exception("Invalid SSL settings supplied");
            }


            if (!string.IsNullOrEmpty(appPoolName))
            {
                // The pool is assigned to the site's root application "/".
                siteToBeCreated.Applications["/"].ApplicationPoolName = appPoolName;
                Console.WriteLine("Set {0} as the ApplicationPool", appPoolName);
            }

            serverManager.CommitChanges();
            Console.WriteLine("Added new FTP Site");
        }

        public static void CreateWebSite(string host, string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string serverautostart, string apppoolname, string bindings, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.CreateWebSite(serverManager, name, path, enableanonymousauthentication, enablebasicauthentication, serverautostart, apppoolname, bindings);
        }

        /// <summary>
        /// Creates a site from a list of bindings. If a site with that name already exists it
        /// returns at once and leaves that site's settings untouched.
        /// </summary>
        public static void CreateWebSite(ServerManager serverManager, string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string serverautostart, string apppoolname, string bindings)
        {
            Console.WriteLine("BINDINGS -> {0}", bindings);

            if (ExistsSite(serverManager, name))
            {
                Console.WriteLine("Site already exists. If you want to apply new settings please delete it from IIS");
                return;
            }

            Site site = null;

            // GetBindings always returns at least one entry, and every entry is http or https. So
            // the loop always creates the site before the pool, autostart and authentication steps
            // below use it.
            BindingInfo[] bindingsArray = GetBindings(bindings);

            // Set once the site exists. The first entry, whatever its protocol, creates the site,
            // and later entries are added to it as extra bindings.
            bool siteCreated = false;
            for (int i = 0; i < bindingsArray.Count(); i++)
            {
                BindingInfo binding = bindingsArray[i];
                if (binding.protocol.Equals("http"))
                {
                    if (!siteCreated)
                    {
                        // The site is created with an http binding taken from this entry's binding
                        // information.
                        site = serverManager.Sites.Add(name, "http", binding.iisBinding, path);
                        siteCreated = true;
                        Console.WriteLine("Created WebSite {0} with the path {1}", name, path);
                        Console.WriteLine("Created the first binding: protocol {0}, iisBinding {1}",
                            binding.protocol, binding.iisBinding);
                    }
                    else
                    {
                        Binding bd = site.Bindings.CreateElement();
                        bd.SetAttributeValue("protocol", "http");
                        bd.SetAttributeValue("bindingInformation", binding.iisBinding);
                        site.Bindings.Add(bd);
                        Console.WriteLine("Created the binding: protocol {0}, iisBinding {1}",
                            binding.protocol, binding.iisBinding);
                    }
                }
                if (binding.protocol.Equals("https"))
                {
                    if (!siteCreated)
                    {
                        // The https overload of Sites.Add takes the certificate hash as bytes, so
                        // "AB:CD" becomes {0xAB, 0xCD}.
                        site = serverManager.Sites.Add(name, binding.iisBinding, path, CertHashStringToByteArray(binding.certificateHash));
                        siteCreated = true;
                        Console.WriteLine("Created WebSite {0} with the path {1}", name, path);
                        Console.WriteLine("Created first binding: protocol {0}, iisBinding {1}, certificateHash {2}",
                            binding.protocol, binding.iisBinding, binding.certificateHash);
                    }
                    else
                    {
                        Binding bd = site.Bindings.CreateElement();
                        bd.SetAttributeValue("protocol", "https");
                        bd.SetAttributeValue("bindingInformation", binding.iisBinding);
                        // Later https bindings store the hash as hex text with the colons
                        // stripped, so "AB:CD" becomes "ABCD".
                        bd.SetAttributeValue("CertificateHash", binding.certificateHash.Replace(":", ""));
                        site.Bindings.Add(bd);
                        Console.WriteLine("Created binding: protocol {0}, iisBinding {1}, certificateHash {2}",
                            binding.protocol, binding.iisBinding, binding.certificateHash);
                    }
                }
            }

            if (!string.IsNullOrEmpty(apppoolname))
            {
                site.Applications["/"].ApplicationPoolName = apppoolname;
                Console.WriteLine("Set {0} as the ApplicationPool", apppoolname);
            }

            if (!string.IsNullOrEmpty(serverautostart))
            {
                // Compared without regard to case, unlike autostart in CreateAppPool. Any other
                // value throws before the commit.
                switch (serverautostart.ToLower())
                {
                    case "true":
                        site.ServerAutoStart = true;
                        break;
                    case "false":
                        site.ServerAutoStart = false;
                        break;
                    default:
                        throw new Exception("serverautostart value must be true or false");
                }
            }

            Configuration config = serverManager.GetApplicationHostConfiguration();

            // Scoped to the site name alone, so the authentication settings apply to the whole
            // site.
            ConfigurationSection section = config.GetSection(
                    "system.webServer/security/authentication/anonymousAuthentication", name);
            section["enabled"] = enableanonymousauthentication;
            ConfigurationSection basicsection = config.GetSection(
                    "system.webServer/security/authentication/basicAuthentication", name);
            basicsection["enabled"] = enablebasicauthentication;

            Console.WriteLine("EnableAnonymousAuthentication was set to {0}", enableanonymousauthentication);
            Console.WriteLine("EnableBasicAuthentication was set to {0}", enablebasicauthentication);

            serverManager.CommitChanges();
        }

        public static void RemoveApplication(string host, string websitename, string name, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.RemoveApplication(serverManager, websitename, name);

        }

        /// <summary>
        /// Looks the application up at "/name". A missing application is only reported, and
        /// CommitChanges runs in both cases.
        /// </summary>
        public static void RemoveApplication(ServerManager serverManager, string websitename, string name)
        {
            bool found = false;

            Application app = serverManager.Sites[websitename].Applications[String.Format("/{0}", name)];

            if (app != null)
            {
                serverManager.Sites[websitename].Applications.Remove(app);
                Console.WriteLine("Deleted Application {0} in the WebSite {1}", name, websitename);
                found = true;
            }

            if (!found)
            {
                Console.WriteLine("DID NOT DELETE Application {0} in the Website {1}. Application was not found on the IIS.", name, websitename);
            }

            serverManager.CommitChanges();
        }

        public static void RemoveAppPool(string host, string name, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.RemoveAppPool(serverManager, name);
        }


        /// <summary>
        /// Matches pool names without regard to case by lowering both sides. The loop stops at the
        /// first match because Remove changes the collection being enumerated.
        /// </summary>
        public static void RemoveAppPool(ServerManager serverManager, string name)
        {
            bool found = false;
            ApplicationPoolCollection AppPoolCollection = serverManager.ApplicationPools;
            foreach (ApplicationPool AppPool in AppPoolCollection)
            {
                if (AppPool.Name.ToLower().Equals(name.ToLower()))
                {
                    serverManager.ApplicationPools.Remove(AppPool);
                    Console.WriteLine("Deleted AppPool {0}", name);
                    found = true;
                    break;
                }
            }
            // The commit runs whether or not a pool was removed.
            serverManager.CommitChanges();
            if (!found)
            {
                Console.WriteLine("DID NOT DELETE AppPool {0}. AppPool was not found on the IIS.", name);
            }
        }

        public static void RemoveFTPSite(string host, string name, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.RemoveFTPSite(serverManager, name);
        }

        /// <summary>
        /// Looks the site up by exact name through the indexer and removes it with no existence
        /// check. Any site can be removed this way, not only FTP sites.
        /// </summary>
        public static void RemoveFTPSite(ServerManager serverManager, string name)
        {
            Site siteToRemove = serverManager.Sites[name];
            serverManager.Sites.Remove(siteToRemove);
            serverManager.CommitChanges();
            Console.WriteLine("Deleted {0} FTP Site", name);

        }

        public static void RemoveWebSite(string host, string name, string hostusername, string hostpassword)
        {
            ServerManager serverManager = ConnectServerManager(host, hostusername, hostpassword);
            MWAMethods.RemoveWebSite(serverManager, name);
        }

        /// <summary>
        /// Matches site names without regard to case and stops at the first match, because Remove
        /// changes the collection being enumerated. The commit runs whether or not a site was
        /// found.
        /// </summary>
        public static void RemoveWebSite(ServerManager serverManager, string name)
        {
            bool found = false;
            SiteCollection sites = serverManager.Sites;
            foreach (Site s in sites)
            {
                if (s.Name.ToLower().Equals(name.ToLower()))
                {
                    serverManager.Sites.Remove(s);
                    Console.WriteLine("Deleted WebSite {0}", name);
                    found = true;
                    break;
                }
            }
            serverManager.CommitChanges();
            if (!found)
            {
                Console.WriteLine("DID NOT DELETE WebSite {0}. WebSite was not found on the IIS.", name);
            }
        }


        /// <summary>
        /// Returns true when the site has an application at "/name". This relies on the collection
        /// indexer returning null for an unknown path.
        /// </summary>
        public static bool ExistsApplication(ServerManager serverManager, string websitename, string name)
        {
            Application app = serverManager.Sites[websitename].Applications["/" + name];
            if (app != null)
            { return true; }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Relies on the pool collection indexer returning null for an unknown name.
        /// </summary>
        public static bool ExistsAppPool(ServerManager serverManager, string name)
        {
            ApplicationPool appPool = serverManager.ApplicationPools[name];
            if (appPool != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Relies on the site collection indexer returning null for an unknown name.
        /// </summary>
        public static bool ExistsSite(ServerManager serverManager, string name)
        {
            Site site = serverManager.Sites[name];
            if (site != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int CountApplications(ServerManager serverManager, string websitename)
        {
            // The count includes the site's root application "/".
            return serverManager.Sites[websitename].Applications.Count();
        }

        public static int CountAppPools(ServerManager serverManager)
        {
            return serverManager.ApplicationPools.Count();
        }
        
        public static int CountSites(ServerManager serverManager)
        {
            return serverManager.Sites.Count();
        }

        /// <summary>
        /// An empty host opens the local configuration. Otherwise it logs on with the given
        /// credentials, impersonates that identity, sets COM security for the process, and then
        /// opens the remote server.
        /// </summary>
        public static ServerManager Logon(string host, string hostUsername, string hostPassword)
        {
            ServerManager serverManager;
            if (string.IsNullOrEmpty(host))
            {
                serverManager = new ServerManager();

                Console.WriteLine("Connected to localhost");

                return serverManager;
            }
            else
            {
                IntPtr token = IntPtr.Zero;

                // An empty username falls back to the name of the current Windows account.
                if (string.IsNullOrEmpty(hostUsername))
                    hostUsername = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                // A null password is passed as an empty string.
                if (hostPassword == null)
                    hostPassword = "";


                // LOGON32_LOGON_NEW_CREDENTIALS returns a token whose supplied credentials are
                // used only for outbound network connections, while local access keeps the current
                // identity. The host is passed as the domain argument.
                if (!Fenlalio.Practices.Common.Interop.Logon.LogonUser(hostUsername, host, hostPassword,
                                   (int)Fenlalio.Practices.Common.Interop.Logon.LogonType.LOGON32_LOGON_NEW_CREDENTIALS, (int)Fenlalio.Practices.Common.Interop.Logon.LogonProvider.LOGON32_PROVIDER_DEFAULT, ref token))
                    throw new Exception(String.Format("An error occurred: {0}!", Errors.GetErrorMessage()));

                // Impersonating on the calling thread lets the following OpenRemote connect with
                // the supplied credentials.
                WindowsIdentity identity = new WindowsIdentity(token);
                WindowsImpersonationContext context = identity.Impersonate();

                /* NAnt doesn't call CoInitializeSecurity, but our code must call this function to successfully serialize
                 * objects returned by WMI queries. Otherwise IStream::Read() or IStream::Write() might return 
                 * Access Denied error. For more. information on this function and its parameters see MSDN.
                 */
                uint hr = CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero,
                                               RPC_C_AUTHN_LEVEL_PKT_PRIVACY, RPC_C_IMP_LEVEL_IMPERSONATE, IntPtr.Zero, EOAC_DYNAMIC_CLOAKING, IntPtr.Zero);

                // Any nonzero HRESULT other than RPC_E_TOO_LATE (security already set in this
                // process) throws, with the code shown as an unsigned decimal number.
                if (hr != 0 && hr != RPC_E_TOO_LATE)
                    throw new Exception(String.Format("Did not CoInitializeSecurity() successfully! Error: {0}", hr));

                serverManager = ServerManager.OpenRemote(host);

                Console.WriteLine("Connected to {0}", host);
                return serverManager;
            }
        }

        /// <summary>
        /// Picks the local ServerManager when host is empty and otherwise delegates to Logon.
        /// Unlike Logon, the local path prints no connection message.
        /// </summary>
        private static ServerManager ConnectServerManager(string host, string hostusername, string hostpassword)
        {
            if (string.IsNullOrEmpty(host))
            {
                return new ServerManager();
            }
            else
            {
                return Logon(host, hostusername, hostpassword);
            }
        }

        /// <summary>
        /// Parses colon-separated hex pairs, so "0A:FF" gives {0x0A, 0xFF}. The array has one byte
        /// per colon-separated part, and a part that is not hex makes Convert.ToInt32 throw
        /// FormatException.
        /// </summary>
        public static byte[] CertHashStringToByteArray(string str)
        {
            string[] strArray = str.Split(':');
            byte[] byteArray = new byte[strArray.Count()];
            int index = 0;
            foreach (string s in strArray)
            {
                byteArray[index] = (byte)Convert.ToInt32(s, 16);
                index++;
            }

            return byteArray;
        }

        /// <summary>
        /// Bindings come in the following format: binding,certificateHash;binding,certificateHash;..
        /// where the certificate hash is only present for https bindings,
        /// and we need to get a filled BindingInfo vector from it
        /// </summary>
        /// <param name="bindingsStr">the bindings</param>
        /// <returns>the filled vector</returns>
        private static BindingInfo[] GetBindings(string bindingsStr)
        {
            // The semicolon count plus one equals the length of Split(';'), so the array is filled
            // exactly. An empty string gives one http entry with an empty binding.
            int count = bindingsStr.Count(f => f == ';') + 1;
            BindingInfo[] bindingsInfo = new BindingInfo[count];

            string[] splittedBindings = bindingsStr.Split(';');
            int index = 0;
            foreach (string str in splittedBindings)
            {
                string[] splittedEntry = str.Split(',');
                bindingsInfo[index] = new BindingInfo();
                // An entry with exactly one comma becomes https, so "*:443:,AB:CD" gives binding
                // "*:443:" and hash "AB:CD". Any other entry is http and uses the text before its
                // first comma, so "*:80:" gives binding "*:80:".
                if (splittedEntry.Count() == 2)
                {
                    bindingsInfo[index].protocol = "https";
                    bindingsInfo[index].iisBinding = splittedEntry[0];
                    bindingsInfo[index].certificateHash = splittedEntry[1];
                }
                else
                {
                    bindingsInfo[index].protocol = "http";
                    bindingsInfo[index].iisBinding = splittedEntry[0];
                    bindingsInfo[index].certificateHash = "";
                }
                index++;
            }

            return bindingsInfo;

        }
        #endregion Methods
    }
}
