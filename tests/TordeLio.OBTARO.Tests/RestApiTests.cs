using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TordeLio.OBTARO.DAL.Impls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.RestAPI;
using Xunit;

namespace TordeLio.OBTARO.Tests
{
    /// <summary>
    /// The RestAPI (007) against the stand-in server (stubs/OBTAROServer), started once in this process on a
    /// free 127.0.0.1 port, with a fresh SQLite database per test. The RestAPI reads its base URLs once, so they
    /// are written into the settings (the rest come from App.config) before its first call.
    /// </summary>
    [Trait("Category", "SQLite")]
    [Collection("SQLite")]
    public class RestApiTests
    {
        private static readonly string ServerUrl = StartServer();

        private static string StartServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            OBTAROServer.Program.Start(url.TrimEnd('/'));
            ConfigurationManager.AppSettings["RestAPIBaseURL"] = url;
            ConfigurationManager.AppSettings["CommonUserAPIBaseURL"] = url;
            return url;
        }

        public RestApiTests(DatabaseFixture db)
        {
            db.CreateDatabase();
            Assert.StartsWith("http://127.0.0.1:", ServerUrl);
        }

        /// <summary>Signs in as the login view does: login, install-wide settings, then book-keeping.</summary>
        private static LoginInfo SignIn(string user = "pumper1", string password = "pass1")
        {
            var auth = new LoginAuth();
            var login = auth.Login(new LoginSession { un = user, pwd = password, IsRemembered = 1, devicet = "Windows", CultureInfo = "en-US" });
            Assert.True(login.Success, login.Message);
            Assert.True(auth.GetCommonUserCheckValues().Result.IsTicketGaugeCopyAllowed);
            auth.BookKeep(login.Result);
            return login.Result;
        }

        [Fact]
        public void SignInRightAndWrongPasswordStoresUsersAndTeams()
        {
            var wrong = new LoginAuth().Login(new LoginSession { un = "pumper1", pwd = "nope", devicet = "Windows", CultureInfo = "en-US" });
            Assert.False(wrong.Success);
            Assert.Equal("Incorrect username and/or password.", wrong.Message);

            LoginInfo info = SignIn();
            Assert.Equal(("Pat", "Pumper", "1", 201L), (info.Firstname, info.Lastname, info.TeamID, info.AuthorityLevelID.Value));
            Assert.False(string.IsNullOrEmpty(info.SessionID));
            Assert.Equal("3", ConfigurationManager.AppSettings["NoOfEditableReadingDays"]);
            Assert.Equal(new[] { "pumper1", "pumper2" }, new UserInfoManagementDAL().GetMany().Select(u => u.UserName).OrderBy(n => n));
            Assert.Equal(new[] { "North Team", "South Team" }, new TeamManagementDAL().GetMany().Select(t => t.DisplayName).OrderBy(n => n));
        }

        [Fact]
        public void AppVersionCheckGivesTheLatestVersion()
        {
            IDictionary<string, object> latest = new AppVersionCheck().GetLatestVersionDetails();
            Assert.Equal("1.2.0.0", latest["version"]);
            Assert.Equal(ServerUrl + "downloads/OBTARO_1.2.0.0.zip", latest["url"]);
            Assert.Equal(true, latest["isMajorRelease"]);
        }
    }
}
