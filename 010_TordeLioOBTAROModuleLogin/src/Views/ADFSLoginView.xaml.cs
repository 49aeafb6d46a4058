/*
 * Hosts a WebBrowser that runs ADFS sign-in in one of two ways chosen by the "Joyn2Enabled"
 * setting. In Joyn2 mode the start page is an authorize URL built from settings. When the browser
 * reaches the redirect URL, the authorization code is taken from the address and a token-request
 * body goes to the view model. In the other mode the browser opens the configured ADFS page. When
 * it lands on that page, the page's body text is parsed as JSON and the session and user fields go
 * to OnADFSLoginSuccess. getADFSLoginPageURL fills clientId and redirectURL, and the Navigated
 * handler reads them later. Script-error suppression is switched on through reflection on the
 * first load or redirect that finds the COM browser.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Navigation;
using MSHTML;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Login.ViewModels;

namespace TordeLio.OBTAROModule.Login.Views
{
    public partial class ADFSLoginView : UserControl, IView
    {
        bool IsJoyn2Enabled;
        string clientId = string.Empty;
        string redirectURL = string.Empty;
        string adfsIDProvider = string.Empty;
        string adfsLoginURL = string.Empty;
        string adfsURLpath2 = string.Empty;
        bool isWebBrowserNavigated = false;
        private string user;
        private string pwd;
        private bool isAdmin = false;

        public ADFSLoginView(ILoginViewViewModel vm)
        {
            this.InitializeComponent();

            // TryParse leaves the flag false when the setting is missing or not a bool, which
            // selects the direct ADFS page.
            Boolean.TryParse(ConfigurationManager.AppSettings["Joyn2Enabled"], out IsJoyn2Enabled);
            if (IsJoyn2Enabled)
                loginPage.Source = new Uri(getADFSLoginPageURL());
            else
                loginPage.Source = new Uri(ConfigurationManager.AppSettings["ADFSLoginPage"]);
            ViewModel = vm;
        }

        public IViewModel ViewModel
        {
            get { return (IViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Besides returning the URL, this fills the fields that loginPage_Navigated reads later.
        /// The setting values are concatenated without escaping.
        /// </summary>
        private string getADFSLoginPageURL()
        {
            string url = string.Empty;
            clientId = ConfigurationManager.AppSettings["UserPoolWebClientId"];
            redirectURL = ConfigurationManager.AppSettings["RedirectURL"];
            adfsIDProvider = ConfigurationManager.AppSettings["ADFSIDProvider"];
            adfsLoginURL = ConfigurationManager.AppSettings["ADFSLoginPage"];
            adfsURLpath2 = ConfigurationManager.AppSettings["ADFSBaseUrlPart2"];
            url = adfsLoginURL + adfsURLpath2 + "/authorize?response_type=code&client_id=" + clientId + "&redirect_uri=" + redirectURL + "&idp_identifier=" + adfsIDProvider;
            return url;
        }

        void loginPage_Navigated(object sender, NavigationEventArgs e)
        {
            Logger.Log("Navigated to " + e.Uri.GetLeftPart(UriPartial.Path), EventLogEntryType.Information);
            string uri = e.Uri.AbsoluteUri;

            if (IsJoyn2Enabled)
            {
                // A substring match, so any address that contains the redirect URL, including its
                // query string, counts as the redirect.
                if (uri.Contains(redirectURL))
                {
                    // Takes the text between the first and second '='. For example, "...?code=abc"
                    // gives "abc".
                    string code = uri.Split('=')[1];
                    List<KeyValuePair<string, string>> body = new List<KeyValuePair<string, string>>();
                    body.Add(new KeyValuePair<string, string>("grant_type", "authorization_code"));
                    body.Add(new KeyValuePair<string, string>("client_id", clientId));
                    body.Add(new KeyValuePair<string, string>("code", code));
                    body.Add(new KeyValuePair<string, string>("redirect_uri", redirectURL));
                    (DataContext as LoginViewViewModel).GetADFSUserDetails(body);
                    // Suppresses script errors once, in case LoadCompleted has not already done
                    // it.
                    if (!isWebBrowserNavigated)
                    {
                        HideScriptErrors(sender as WebBrowser, true);
                    }
                }
            }
            else
            {
                var adfsUrl = ConfigurationManager.AppSettings["ADFSLoginPage"];
                // The non-Joyn2 flow expects the ADFS page to return its result as JSON at the
                // same URL it started from. The comparison ignores case.
                if (uri.Equals(adfsUrl, StringComparison.CurrentCultureIgnoreCase))
                {
                    Dictionary<string, object> result =
                        JSONHelper.GetDeserializedObject<Dictionary<string, object>>(((sender as WebBrowser).Document as HTMLDocument).body.innerText);
                    // AuthorityLevelID is unboxed straight to long, so the deserializer must
                    // produce a long for it. A null UserRoleNames becomes an empty string.
                    if (result != null)
                        (DataContext as LoginViewViewModel).OnADFSLoginSuccess(result["SessionId"].ToString(), result["UserName"].ToString(), pwd, result["FirstName"].ToString(), result["LastName"].ToString(), (long)result["AuthorityLevelID"], result["UserRoleNames"] == null ? string.Empty : result["UserRoleNames"].ToString());
                }
            }
        }

        /// <summary>
        /// Reaches the WebBrowser's private "_axIWebBrowser2" COM object by reflection and sets its
        /// Silent property. If the field or the object is not there yet, it returns without setting
        /// the flag, so a later call tries again.
        /// </summary>
        public void HideScriptErrors(WebBrowser wb, bool Hide)
        {
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
                return;
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
            // Set only after Silent was actually applied.
            isWebBrowserNavigated = true;
        }

        private void loginPage_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;
            // GetLeftPart(UriPartial.Path) drops the query, so query values such as the
            // authorization code stay out of the log.
            Logger.Log("Navigating to " + (wb.Source == null ? string.Empty : wb.Source.GetLeftPart(UriPartial.Path)), EventLogEntryType.Information);
        }

        private void loginPage_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Retries on each completed load until suppression succeeds once.
            if (!isWebBrowserNavigated)
            {
                HideScriptErrors(sender as WebBrowser, true);
            }
        }
    }
}
