using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace NAntTasks.Tests
{
    /// <summary>
    /// One test a job: NAnt runs the task, the task starts the tool's copy, the tool calls
    /// MWAMethods, and the result is read back from the configuration file.
    /// </summary>
    public class JobTests : ConfigFolderTest
    {
        [Fact]
        public void WebSiteCreateAddsTheSiteWithBindingsPoolAndAuthentication()
        {
            string log = RunNAnt("websitecreate name='Shop' path='/srv/my shop' bindings='*:80:;*:443:,0A:FF' apppoolname='ShopPool' " +
                                 "serverautostart='false' enablebasicauthentication='true' hostpassword='pw'");

            Assert.Contains("Created WebSite Shop with the path /srv/my shop", log);
            Assert.True(MWAMethods.ExistsSite(Server(), "Shop"));
            XElement site = Site("Shop");
            Assert.Equal("false", (string)site.Attribute("serverAutoStart"));
            Assert.Equal(new[] { "http *:80:", "https *:443:" },
                site.Descendants("binding").Select(b => b.Attribute("protocol").Value + " " + b.Attribute("bindingInformation").Value));
            Assert.Equal("ShopPool", (string)site.Element("application").Attribute("applicationPool"));
            Assert.Equal("false", (string)Section("Shop", "anonymousAuthentication").Attribute("enabled"));
            Assert.Equal("true", (string)Section("Shop", "basicAuthentication").Attribute("enabled"));
        }

        [Fact]
        public void WebSiteRemoveTakesOutTheSiteWhateverTheCase()
        {
            Output(() => MWAMethods.CreateWebSite(Server(), "My Shop", "/srv/shop", false, false, null, null, "*:80:"));

            string log = RunNAnt("websiteremove name='MY SHOP'");

            Assert.Contains("Deleted WebSite MY SHOP", log);
            Assert.False(MWAMethods.ExistsSite(Server(), "My Shop"));
        }

        [Fact]
        public void AppCreateAddsTheApplicationWithPoolAndAuthentication()
        {
            Output(() => MWAMethods.CreateWebSite(Server(), "Shop", "/srv/shop", false, false, null, null, "*:80:"));

            // enableanonymousauthentication is omitted, so the tool gets that flag with no value.
            string log = RunNAnt("appcreate websitename='Shop' name='api' path='/srv/my api' apppoolname='ApiPool' enablebasicauthentication='true'");

            Assert.Contains("VDir api has been created in the WebSite Shop", log);
            Assert.True(MWAMethods.ExistsApplication(Server(), "Shop", "api"));
            XElement app = Site("Shop").Elements("application").Single(a => (string)a.Attribute("path") == "/api");
            Assert.Equal("ApiPool", (string)app.Attribute("applicationPool"));
            Assert.Equal("/srv/my api", (string)app.Element("virtualDirectory").Attribute("physicalPath"));
            Assert.Equal("false", (string)Section("Shop/api", "anonymousAuthentication").Attribute("enabled"));
            Assert.Equal("true", (string)Section("Shop/api", "basicAuthentication").Attribute("enabled"));
        }

        [Fact]
        public void AppRemoveTakesOutTheApplication()
        {
            Output(() =>
            {
                MWAMethods.CreateWebSite(Server(), "Shop", "/srv/shop", false, false, null, null, "*:80:");
                MWAMethods.CreateApplication(Server(), "Shop", "api", "/srv/api", false, false, null);
            });

            string log = RunNAnt("appremove websitename='Shop' name='api'");

            Assert.Contains("Deleted Application api in the WebSite Shop", log);
            Assert.False(MWAMethods.ExistsApplication(Server(), "Shop", "api"));
            Assert.Equal(1, MWAMethods.CountApplications(Server(), "Shop"));
            Assert.Equal(new[] { "Shop" }, Config.Root.Elements("location").Select(l => (string)l.Attribute("path")));
        }

        [Fact]
        public void AppPoolCreateSetsEveryGivenProperty()
        {
            string log = RunNAnt("apppoolcreate name='Pool' managedruntimeversion='v_4_0' managedpipelinemode='classic' autostart='false' " +
                                 "identitytype='specificuser' processmodelusername='svc' processmodelpassword='top secret'");

            Assert.Contains("Created AppPool Pool", log);
            Assert.True(MWAMethods.ExistsAppPool(Server(), "Pool"));
            XElement pool = Config.Descendants("applicationPools").Single().Element("add");
            Assert.Equal("v4.0", (string)pool.Attribute("managedRuntimeVersion"));
            Assert.Equal("Classic", (string)pool.Attribute("managedPipelineMode"));
            Assert.Equal("false", (string)pool.Attribute("autoStart"));
            XElement processModel = pool.Element("processModel");
            Assert.Equal("SpecificUser", (string)processModel.Attribute("identityType"));
            Assert.Equal("svc", (string)processModel.Attribute("userName"));
            Assert.Equal("top secret", (string)processModel.Attribute("password"));
        }

        [Fact]
        public void AppPoolRemoveTakesOutThePoolWhateverTheCase()
        {
            Output(() => MWAMethods.CreateAppPool(Server(), "App Pool", null, null, null, null, null, null));

            string log = RunNAnt("apppoolremove name='APP POOL'");

            Assert.Contains("Deleted AppPool APP POOL", log);
            Assert.Equal(0, MWAMethods.CountAppPools(Server()));
        }

        [Fact]
        public void FtpSiteCreateAddsTheSiteWithOneAllowRulePerUser()
        {
            string log = RunNAnt("ftpsitecreate name='Files' port='2121' path='/srv/ftp files' apppoolname='FtpPool' anonymousauthentication='true' " +
                                 "accesstype='Allow' users='alice,bob' permissions='Read' sslcontrolchannelpolicy='SslRequire' sslDataChannelPolicy='SslRequire'",
                                 "ftpsitecreate name='Open' port='2122' path='/srv/open'",
                                 "ftpsitecreate name='Bad' port='2123' path='/srv/bad' sslcontrolchannelpolicy='SslAllow' sslDataChannelPolicy='SslRequire' failonerror='false'");

            Assert.Contains("Added new FTP Site", log);
            Assert.Contains("ftpsitecreate.exe exited with code 1", log);
            Assert.Equal(new[] { "Files", "Open" }, Config.Descendants("site").Select(s => (string)s.Attribute("name")));
            Assert.Empty(Section("Open", "authorization").Elements("add"));
            XElement site = Site("Files");
            Assert.Equal("/srv/ftp files", (string)site.Descendants("virtualDirectory").Single().Attribute("physicalPath"));
            Assert.Equal("ftp *:2121:", string.Join(";", site.Descendants("binding").Select(b => b.Attribute("protocol").Value + " " + b.Attribute("bindingInformation").Value)));
            Assert.Equal("FtpPool", (string)site.Element("application").Attribute("applicationPool"));
            XElement security = site.Element("ftpServer").Element("security");
            Assert.Equal("true", (string)security.Descendants("anonymousAuthentication").Single().Attribute("enabled"));
            Assert.Equal("false", (string)security.Descendants("basicAuthentication").Single().Attribute("enabled"));
            Assert.Equal("SslRequire", (string)security.Element("ssl").Attribute("dataChannelPolicy"));
            Assert.Equal(new[] { "Allow alice Read", "Allow bob Read" },
                Section("Files", "authorization").Elements("add").Select(a => a.Attribute("accessType").Value + " " + a.Attribute("users").Value + " " + a.Attribute("permissions").Value));
        }

        [Fact]
        public void FtpSiteRemoveTakesOutTheSite()
        {
            Output(() => MWAMethods.CreateFTPSite(Server(), "My Files", 21, false, true, "/srv/ftp", null, "Allow", "alice", "Read", null, null));

            string log = RunNAnt("ftpsiteremove name='My Files'");

            Assert.Contains("Deleted My Files FTP Site", log);
            Assert.Equal(0, MWAMethods.CountSites(Server()));
            Assert.Empty(Config.Root.Elements("location"));
        }

        [Fact]
        public void ExistsAndCountAnswerWhatTheServerHolds()
        {
            Output(() =>
            {
                MWAMethods.CreateAppPool(Server(), "Pool", null, null, null, null, null, null);
                MWAMethods.CreateWebSite(Server(), "Shop", "/srv/shop", false, false, null, "Pool", "*:80:");
                MWAMethods.CreateApplication(Server(), "Shop", "api", "/srv/api", false, false, null);
            });

            var server = Server();
            Assert.True(MWAMethods.ExistsSite(server, "Shop"));
            Assert.False(MWAMethods.ExistsSite(server, "Other"));
            Assert.True(MWAMethods.ExistsApplication(server, "Shop", "api"));
            Assert.False(MWAMethods.ExistsApplication(server, "Shop", "web"));
            Assert.True(MWAMethods.ExistsAppPool(server, "Pool"));
            Assert.False(MWAMethods.ExistsAppPool(server, "Other"));
            Assert.Equal(1, MWAMethods.CountSites(server));
            Assert.Equal(2, MWAMethods.CountApplications(server, "Shop"));
            Assert.Equal(1, MWAMethods.CountAppPools(server));
        }

        [Fact]
        public void TaskWithAHostLogsOnFirstAndFailsChangingNothingWhenThatFails()
        {
            Output(() => MWAMethods.CreateWebSite(Server(), "Shop", "/srv/shop", false, false, null, null, "*:80:"));

            string log = RunNAnt("websiteremove host='buildhost' name='Shop' hostusername='deploy' hostpassword='pw' failonerror='false'");

            Assert.Contains("Logon.LogonUser", log);
            Assert.DoesNotContain("Connected to buildhost", log);
            Assert.Contains("websiteremove.exe exited with code 1", log);
            Assert.True(MWAMethods.ExistsSite(Server(), "Shop"));
        }
    }
}
