using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace NAntTasks.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, through MWAMethods, the tool and the tasks.
    /// </summary>
    public class RuleTests : ConfigFolderTest
    {
        [Fact]
        public void BindingsStringGivesOneBindingPerEntryAndHttpsHashesAsBytes()
        {
            Output(() =>
            {
                MWAMethods.CreateWebSite(Server(), "Plain", "/srv/a", false, false, null, null, "*:80:;*:81:;*:443:,AB:CD");
                MWAMethods.CreateWebSite(Server(), "Secure", "/srv/b", false, false, null, null, "*:443:,0A:FF;*:80:");
            });

            Assert.Equal(new[] { "http *:80: ", "http *:81: ", "https *:443: ABCD" }, Bindings("Plain"));
            // An https first entry creates the site with the hash turned into bytes.
            Assert.Equal(new[] { "https *:443: 0AFF", "http *:80: " }, Bindings("Secure"));
        }

        [Fact]
        public void ExistingWebSiteIsLeftAloneAndExistingApplicationKeepsItsPath()
        {
            string output = Output(() =>
            {
                MWAMethods.CreateWebSite(Server(), "Shop", "/srv/shop", false, false, null, null, "*:80:");
                MWAMethods.CreateApplication(Server(), "Shop", "api", "/srv/api", false, false, null);
                MWAMethods.CreateWebSite(Server(), "Shop", "/srv/other", true, true, null, "Pool", "*:8080:");
                MWAMethods.CreateApplication(Server(), "Shop", "api", "/srv/other", true, false, "Pool");
            });

            Assert.Contains("Site already exists", output);
            Assert.Contains("VDir api in the WebSite Shop already exists", output);
            Assert.Equal(new[] { "http *:80: " }, Bindings("Shop"));
            Assert.Equal(new[] { "/srv/shop", "/srv/api" }, Site("Shop").Descendants("virtualDirectory").Select(v => (string)v.Attribute("physicalPath")));
            // The pool and the authentication of an existing application are still applied.
            Assert.Equal("Pool", (string)Site("Shop").Elements("application").Last().Attribute("applicationPool"));
            Assert.Equal("true", (string)Section("Shop/api", "anonymousAuthentication").Attribute("enabled"));
        }

        [Theory]
        [InlineData("V_2_0", "v2.0")]
        [InlineData("v_3_5", "v3.5")]
        [InlineData("v4.0", "v4.0")]
        public void AppPoolRuntimeVersionTakesItsAliases(string given, string written)
        {
            string output = Output(() => MWAMethods.CreateAppPool(Server(), "Pool", given, null, null, null, null, null));

            Assert.Equal(written, (string)Config.Descendants("applicationPools").Single().Element("add").Attribute("managedRuntimeVersion"));
            Assert.DoesNotContain("ManagedPipelineMode", output);
        }

        [Fact]
        public void AppPoolRefusesABadAutostartAndASpecificUserWithoutAUser()
        {
            Assert.Equal("autostart value must be true or false",
                Assert.Throws<Exception>(() => Output(() => MWAMethods.CreateAppPool(Server(), "Pool", null, null, "True", null, null, null))).Message);
            Assert.StartsWith("No processmodeluser supplied!",
                Assert.Throws<Exception>(() => Output(() => MWAMethods.CreateAppPool(Server(), "Pool", null, null, null, "SpecificUser", null, "pw"))).Message);
            Assert.False(File.Exists(ConfigPath));
        }

        [Fact]
        public void FtpSiteRefusesAnSslPairOutsideTheFourAllowed()
        {
            Assert.Equal("Invalid SSL settings supplied",
                Assert.Throws<Exception>(() => Output(() => MWAMethods.CreateFTPSite(Server(), "Files", 21, false, true, "/srv/ftp", null,
                    "Allow", "alice", "Read", "SslAllow", "SslRequire"))).Message);
            Assert.False(File.Exists(ConfigPath));
        }

        [Fact]
        public void RemovingWhatIsNotThereIsReported()
        {
            string output = Output(() =>
            {
                MWAMethods.CreateWebSite(Server(), "Shop", "/srv/shop", false, false, null, null, "*:80:");
                MWAMethods.RemoveApplication(Server(), "Shop", "api");
                MWAMethods.RemoveWebSite(Server(), "Other");
                MWAMethods.RemoveAppPool(Server(), "Pool");
            });

            Assert.Contains("DID NOT DELETE Application api in the Website Shop.", output);
            Assert.Contains("DID NOT DELETE WebSite Other.", output);
            Assert.Contains("DID NOT DELETE AppPool Pool.", output);
            Assert.Equal(1, MWAMethods.CountSites(Server()));
        }

        [Fact]
        public void LoggedArgumentLinesMaskThePasswordsThatTheToolStillGets()
        {
            string log = RunNAnt("websitecreate name='Shop' path='/srv/shop' bindings='*:80:' hostpassword='hidden'",
                                 "apppoolcreate name='Pool' identitytype='SpecificUser' processmodelusername='svc' processmodelpassword='secret'");

            Assert.Contains(" --hostpassword \"********\" ", log);
            Assert.Contains(" --processmodelpassword ***** ", log);
            Assert.DoesNotContain("hidden", log);
            Assert.DoesNotContain("secret", log);
            Assert.Equal("secret", (string)Config.Descendants("processModel").Single().Attribute("password"));
        }

        [Fact]
        public void ToolUnderAnotherNameListsTheTaskNamesAndFails()
        {
            string output = Run("mono", string.Format("\"{0}/bin/MWATool.exe\" --name Shop", Root), out int exitCode);

            Assert.NotEqual(0, exitCode);
            Assert.Contains("websitecreate, websiteremove, appcreate, appremove, apppoolcreate, apppoolremove, ftpsitecreate, ftpsiteremove", output);
        }

        private string[] Bindings(string site)
        {
            return Site(site).Descendants("binding")
                .Select(b => string.Format("{0} {1} {2}", b.Attribute("protocol").Value, b.Attribute("bindingInformation").Value,
                    (string)b.Attribute("certificateHash") ?? (string)b.Attribute("CertificateHash")))
                .ToArray();
        }
    }
}
