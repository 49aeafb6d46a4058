/*
 * Runs the login screen and its forgot-password and reset-password screens. The constructor
 * resolves the login service and event aggregator from the Unity container and wires a
 * BackgroundWorker, then Initialize sets the UI culture, builds the commands, subscribes to
 * language switching and loads remembered users. Initialize must run before anything else because
 * it stores the culture in Application.Current.Properties, which later login calls read, and
 * because the Username and Password setters use LoginOKCommand. A login click runs IsLoginSuccess
 * on the worker thread; it picks Cognito, standard or offline login, publishes session data and
 * registers IFDGData, and DoWork then navigates or shows _errorMsg. ADFS sign-in and the
 * email-then-reset password flow take separate paths through the same shared state.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using Unity.Injection;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTAROModule.Login.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using TordeLio.OBTARO.Common.Responses;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTAROModule.Login.ViewModels
{
    using Resources = TordeLio.OBTAROModule.Login.Properties.Resources;

    /// <summary>
    /// Acts as both the login command source and a bindable object; every bound property raises
    /// PropertyChanged by its literal name, so a renamed property needs its string changed too.
    /// </summary>
    public class LoginViewViewModel : ILoginViewViewModel, TordeLio.OBTARO.Infrastructure.IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        private string _username;
        private string _password;
        private string _firstName;
        private string _lastName;
        /// <summary>
        /// Sent as the device type only on online logins; the offline LoginSession leaves it unset.
        /// </summary>
        private static readonly string _deviceType = "Windows";
        private DateTime _lastLogInTime;
        private IEnumerable<LoginInfo> _loggedInUsers;
        private bool _showLoginError;
        /// <summary>
        /// Holds the last failure text, written by IsLoginSuccess or GetADFSUserDetails and read
        /// later by the error dialog on the dispatcher thread.
        /// </summary>
        private string _errorMsg;
        /// <summary>
        /// Resolved as the concrete RestAPI.LoginAuth type, not through the container's interface
        /// mapping, yet stored and used through ILoginAuth.
        /// </summary>
        private TordeLio.OBTARO.BL.Interfaces.ILoginAuth _loginAuth;
        private Unity.IUnityContainer _container;
        private Microsoft.Practices.Prism.Events.IEventAggregator _eventAggregator;
        /// <summary>
        /// Used only to register and navigate the login, forgot-password and reset-password views
        /// in the content region.
        /// </summary>
        private readonly Microsoft.Practices.Prism.Regions.IRegionManager _manager;

        public DelegateCommand LoginOKCommand { get; set; }
        public DelegateCommand LoginCancelCommand { get; set; }
        public DelegateCommand CloseErrorCommand { get; set; }
        public DelegateCommand NewAction { get; private set; }
        public DelegateCommand SaveAction { get; private set; }

        public DelegateCommand ForgotPasswordCommand { get; set; }
        public DelegateCommand ConfirmEmailCommand { get; set; }
        public DelegateCommand ResetPasswordCommand { get; set; }
        public DelegateCommand BackToLoginCommand { get; set; }

        /// <summary>
        /// Event handlers are attached before Initialize, and Initialize must finish before any
        /// property setter runs, since the Username and Password setters dereference
        /// LoginOKCommand.
        /// </summary>
        public LoginViewViewModel(IUnityContainer container, IRegionManager manager)
        {
            _container = container;
            _manager = manager;
            // Each view model instance gets the login service from the container, and all login,
            // reset and ADFS calls in this class go through it.
            _loginAuth = _container.Resolve<TordeLio.OBTARO.RestAPI.LoginAuth>();
            _eventAggregator = _container.Resolve<IEventAggregator>();
            LoginBackgroundWorker.DoWork += LoginBackgroundWorker_DoWork;
            LoginBackgroundWorker.RunWorkerCompleted += LoginBackgroundWorker_RunWorkerCompleted;
            this.Initialize();
        }

        public string Username
        {
            get
            {
                return this._username;
            }
            set
            {
                this._username = value;
                // Re-evaluates the OK command so the button enables once both Username and
                // Password hold non-whitespace text.
                LoginOKCommand.RaiseCanExecuteChanged();
                OnPropertyChanged("Username");
            }
        }
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
                // Same re-query as Username; clearing either field disables login again.
                LoginOKCommand.RaiseCanExecuteChanged();
                OnPropertyChanged("Password");
            }
        }

        public string FirstName
        {
            get { return this._firstName; }
            set
            {
                this._firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return this._lastName; }
            set
            {
                this._lastName = value;
                OnPropertyChanged("LastName");
            }
        }
        /// <summary>
        /// Defaults to true and is sent to the server as 1 or 0 in every LoginSession.
        /// </summary>
        private bool _isRemembered = true;
        public bool IsRemembered
        {
            get { return this._isRemembered; }
            set
            {
                this._isRemembered = value;
                OnPropertyChanged("IsRemembered");
            }
        }

        public DateTime LastLogInTime
        {
            get
            {
                return this._lastLogInTime;
            }

            set
            {
                this._lastLogInTime = value;
                OnPropertyChanged("LastLogInTime");
            }
        }

        /// <summary>
        /// Starts null; PopulateLoggedInUserInfo fills it with remembered users only, while
        /// ChangeLanguage replaces it with the unfiltered GetAll result.
        /// </summary>
        public IEnumerable<LoginInfo> LoggedInUsers
        {
            get
            {
                return this._loggedInUsers;
            }

            set
            {
                this._loggedInUsers = value;
                OnPropertyChanged("LoggedInUsers");
            }
        }

        #region CultureInfo
        /// <summary>
        /// Only a bindable value; the login path reads the culture from
        /// Application.Current.Properties["cultureInfo"], not from this property.
        /// </summary>
        private string _cultureInfo = "en-US";
        public string CultureInfo
        {
            get { return _cultureInfo; }
            set
            {
                _cultureInfo = value;
                OnPropertyChanged("CultureInfo");
            }
        }
        #endregion

        public bool ShowLoginError
        {
            get
            {
                return this._showLoginError;
            }

            set
            {
                this._showLoginError = value;
                OnPropertyChanged("ShowLoginError");
            }
        }

        private bool isBusy;
        /// <summary>
        /// Raises a change only when the value differs, and DoWork sets it from the worker thread
        /// as well as from dispatcher callbacks.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// A single worker is reused for every attempt; ExecuteLoginOK checks IsBusy on it so two
        /// logins never overlap.
        /// </summary>
        private BackgroundWorker LoginBackgroundWorker = new BackgroundWorker();

        /// <summary>
        /// Dialogs set this false while they are shown and back to true afterwards, hiding the
        /// loader behind each message box.
        /// </summary>
        private bool _showLoader = true;
        public bool ShowLoader
        {
            get
            {
                return _showLoader;
            }
            set
            {
                if (_showLoader != value)
                {
                    _showLoader = value;
                    OnPropertyChanged("ShowLoader");
                }
            }
        }

        #region INotif:ProgressValue

        /// <summary>
        /// Starts at 1 and no code in this class changes it.
        /// </summary>
        private int progressValue = 1;

        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                if (progressValue == value) return;

                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        #endregion

        #region INotif:ProgressContent

        /// <summary>
        /// Stepped through resource messages during login: initial, check server, save user info,
        /// then done.
        /// </summary>
        private string progressContent = "";

        public string ProgressContent
        {
            get { return progressContent; }
            set
            {
                if (progressContent == value) return;

                progressContent = value;
                OnPropertyChanged("ProgressContent");
            }
        }

        #endregion

        #region LoadingContent

        private string _loadingContent = Resources.Loading_Txt;

        public string LoadingContent
        {
            get { return _loadingContent; }
            set
            {
                this._loadingContent = Resources.Loading_Txt;                
                OnPropertyChanged("LoadingContent");
            }
        }

        #endregion
        #region ForgotPassword

        /// <summary>
        /// Cleared when the forgot-password view opens, validated by ValidateUserEmail, and later
        /// passed to ResetPassword, so it must still hold the validated address when the reset is
        /// sent.
        /// </summary>
        private string _emailId = string.Empty;
        public string EmailId
        {
            get { return _emailId; }
            set
            {
                this._emailId = value;
                OnPropertyChanged("EmailId");
            }
        }

        private string _verificationCode = string.Empty;
        public string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                this._verificationCode = value;
                OnPropertyChanged("VerificationCode");
            }
        }

        /// <summary>
        /// Bindable only; SendResetPassword takes the new password, confirmation and code as
        /// parameters instead of reading these properties.
        /// </summary>
        private string _newPassword = string.Empty;
        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                this._newPassword = value;
                OnPropertyChanged("NewPassword");
            }
        }

        private string _confirmPassword = string.Empty;
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                this._confirmPassword = value;
                OnPropertyChanged("ConfirmPassword");
            }
        }

        #endregion

        #region Cognito Login

        /// <summary>
        /// Initialize sets the backing field directly from configuration, so no PropertyChanged is
        /// raised for the initial value.
        /// </summary>
        private bool _isCognitoLoginEnabled = false;
        public bool IsCognitoLoginEnabled
        {
            get { return _isCognitoLoginEnabled; }
            set
            {
                this._isCognitoLoginEnabled = value;
                OnPropertyChanged("IsCognitoLoginEnabled");
            }
        }

        #endregion
        /// <summary>
        /// Runs once from the constructor; the culture must be applied before resources are read,
        /// and stored in application properties before any login reads it.
        /// </summary>
        private void Initialize()
        {
            var _cultureInfo = UserCultureInfo.GetUserCultureInfo();
            // CurrentUICulture is per thread, so this affects only the constructing thread; DoWork
            // sets it again on the worker thread.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(_cultureInfo);
            // The can-execute predicate checks both fields; e.g. Username "jdoe" with Password "
            // " keeps the command disabled.
            this.LoginOKCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(this.ExecuteLoginOK, () => !String.IsNullOrWhiteSpace(this.Username) && !String.IsNullOrWhiteSpace(this.Password));
            this.ForgotPasswordCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(LoadForgotPasswordView);
            this.ConfirmEmailCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(ValidateUserEmail);
            this.BackToLoginCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(LoadLoginView);
            this.LoginCancelCommand = new
                Microsoft.Practices.Prism.Commands.DelegateCommand(this.ExecuteLoginCancel);
            this.CloseErrorCommand = new
                Microsoft.Practices.Prism.Commands.DelegateCommand(this.ExecuteCloseError);

            // Any message sent with the "SwitchLanguage" token and a bool payload triggers
            // ChangeLanguage on this instance.
            Messenger.Default.Register<bool>(this, x => ChangeLanguage(x), "SwitchLanguage");

            this.PopulateLoggedInUserInfo();

            // Shared with the worker thread and with every LoginSession built in IsLoginSuccess,
            // which calls ToString on it and would fail if it were missing.
            Application.Current.Properties["cultureInfo"] = _cultureInfo;
            // TryParse writes false when the key is absent or not "true"/"false", so Cognito login
            // stays off by default.
            Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["CognitoAuthEnabled"], out _isCognitoLoginEnabled);
        }

        /// <summary>
        /// Reloads the user list, then asks for confirmation before persisting the chosen culture.
        /// </summary>
        private void ChangeLanguage(bool val)
        {
            var adfsUserInfo = _loginAuth.GetAll();
            // Assigns the result without checking Success and without the remembered-user filter
            // that PopulateLoggedInUserInfo applies.
            LoggedInUsers = adfsUserInfo.Result;

            var viewModel = (LoggedInUsers != null && _username != null) ? LoggedInUsers.FirstOrDefault(x => x.Username.ToLower().Equals(_username.ToLower())) : null;

            // true selects "ru-RU" and false selects "en-US". The choice is stored only when the
            // dialog is confirmed, and is not applied to the running thread; it is read back
            // through GetUserCultureInfo in Initialize.
            if (val)
            {
                if (CustomMessageBoxView.Show(Resources.LGM_LangWarMsg, Resources.Alert_Btn, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_BtnSp))
                    UserCultureInfo.WriteUserCultureInfo("ru-RU");
            }
            else
            {
                if (CustomMessageBoxView.Show(Resources.LGM_LangWarMsg, Resources.Alert_Btn, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_BtnSp))
                    UserCultureInfo.WriteUserCultureInfo("en-US");
            }
            // Runs whether or not the dialog was confirmed.
            EORSequenceHelper.ClearSequence();
        }

        /// <summary>
        /// Keeps only users whose IsRemembered equals 1, oldest LastLogInTime first; if the call
        /// fails or returns nothing, LoggedInUsers keeps its previous value.
        /// </summary>
        private void PopulateLoggedInUserInfo()
        {
            var  _userInfo = _loginAuth.GetAll();           
            if (_userInfo.Success && _userInfo.Result !=  null && _userInfo.Result.Count() > 0)
            {
                this.LoggedInUsers = _userInfo.Result.Where(x => x.IsRemembered.HasValue && x.IsRemembered.Value.Equals(1L)).ToObservableCollection().OrderBy(x => x.LastLogInTime.Value);
                this.LoggedInUsers.FirstOrDefault();
            }
            return;
        }

        /// <summary>
        /// A click while a login is still running is silently ignored rather than queued.
        /// </summary>
        private void ExecuteLoginOK()
        {           
            if (!LoginBackgroundWorker.IsBusy)
            {
                LoginBackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread, so every UI-affecting step is either a bindable property set or
        /// marshalled with Dispatcher.BeginInvoke.
        /// </summary>
        private void LoginBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Restores the chosen culture on this thread so resource strings and the error dialog
            // appear in the user's language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Application.Current.Properties["cultureInfo"].ToString());
            IsBusy = true;
            ProgressContent = Resources.LGM_AuthenticationInitialProgressContent;
            Logger.Log(string.Format("Login attempted for {0} ", Username), EventLogEntryType.Information);

            // IsLoginSuccess fills FirstName and the session state first, so the UserNameEvent
            // published below carries the authenticated first name.
            if (IsLoginSuccess(Username, Password))
            {
                // BeginInvoke only queues the navigation, so the events, log entry and "LoggedIn"
                // message below may go out before the routes view is shown.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
              new Action(() =>
              {                                  
                  ApplicationCommands.NavigateCommand.Execute(new Tuple<string, object>(RegionNames.ContentRegion, new Uri(ViewNames.MyRoutesView, UriKind.Relative)));
              }));
                _eventAggregator.GetEvent<UserNameEvent>().Publish(this.FirstName);
                _eventAggregator.GetEvent<HeaderNameEvent>().Publish("My Routes");
                Logger.Log(string.Format("Login successful for {0} ", Username), EventLogEntryType.Information);
                this.IsBusy = false;
                this.ProgressContent = Resources.LGM_AuthenticationDone;
                // Other modules listen for the "LoggedIn" token and receive the username as typed,
                // not trimmed.
                Messenger.Default.Send<string>(Username, "LoggedIn");
            }
            else
            {
                // The whole failure path runs on the dispatcher; IsBusy, set true at the start of
                // DoWork, is cleared only after the dialog call returns.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    this.ProgressContent = Resources.LGM_AuthenticationDone;
                    this.ShowLoader = false;
                    // Shows whatever IsLoginSuccess stored in _errorMsg, either the server message
                    // or an exception message.
                    CustomMessageBoxView.Show(_errorMsg, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                    this.ShowLoader = true;
                    this.IsBusy = false;
                }));
                
            }
        }

        /// <summary>
        /// Nothing runs on completion; the UI updates for an attempt are made or queued from DoWork
        /// itself.
        /// </summary>
        private void LoginBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Chooses the login route from network state and the Cognito flag, then treats a result as
        /// valid only if it succeeded and, for non-Cognito logins, carries a non-empty SessionID.
        /// On success it stores globalConfig and loginInfo in application properties, copies the
        /// names and last login time, registers IFDGData for this user and book-keeps the session;
        /// any exception becomes false with its message in _errorMsg.
        /// </summary>
        private bool IsLoginSuccess(string userName, string password)
        {
            try
            {
                OBTAROApiResult<LoginInfo> loginRequest = null;
                if (this.LoggedInUsers != null)
                {
                    LoginInfo loginInfo = this.LoggedInUsers.FirstOrDefault(x => x.Username.ToLower().Equals(userName.ToLower()));
                }
                this.ProgressContent = Resources.LGM_AuthenticationCheckServerMsg;

                // With no active network the offline login is used, which receives the username
                // untrimmed and no device type or culture.
                if (CheckInternetAccess.IsAvailableNetworkActive())
                {
                    if (IsCognitoLoginEnabled)
                    {
                        loginRequest = _loginAuth.LoginWithCognito(new LoginSession
                        {
                            un = userName.TrimStart().TrimEnd(),
                            pwd = password,
                            IsRemembered = IsRemembered ? 1 : 0,
                            devicet = _deviceType,
                            CultureInfo = Application.Current.Properties["cultureInfo"].ToString()
                        }).Result;
                    }
                    else
                    {
                        loginRequest = _loginAuth.Login(
                        new LoginSession
                        {
                            un = userName.TrimStart().TrimEnd(),
                            pwd = password,
                            IsRemembered = IsRemembered ? 1 : 0,
                            devicet = _deviceType,
                            CultureInfo = Application.Current.Properties["cultureInfo"].ToString()
                        });
                    }
                }
                else
                {
                    loginRequest = _loginAuth.OfflineLogin(new LoginSession { un = userName, pwd = password, IsRemembered = IsRemembered ? 1 : 0 });
                }
                if (loginRequest != null && loginRequest.Success)
                {
                    // A standard login that reports success but returns an empty SessionID is
                    // treated as failure and shows loginRequest.Message.
                    if (IsCognitoLoginEnabled || !String.IsNullOrEmpty(loginRequest.Result.SessionID))
                    {

                        // Fetched only after a valid login and stored as "globalConfig" before the
                        // user data, so both are in place before BookKeep runs.
                        CommonUserCheckInfo resultConfig = this._loginAuth.GetCommonUserCheckValues().Result;
                        Application.Current.Properties["globalConfig"] = resultConfig;

                        LoginInfo resultUserInfo = loginRequest.Result;
                        Application.Current.Properties["loginInfo"] = resultUserInfo;
                        this.FirstName = resultUserInfo.Firstname;
                        this.LastName = resultUserInfo.Lastname;
                        this.LastLogInTime = resultUserInfo.LastLogInTime.Value;

                        // ContainerControlledLifetimeManager makes the container hand out one
                        // OBTAROData per registration, built with this user's LoginInfo; each
                        // later login registers again with the newer user.
                        this._container.RegisterType<IFDGData, OBTAROData>(new ContainerControlledLifetimeManager(),
                        new InjectionConstructor(_container, resultUserInfo));

                        this.ProgressContent = Resources.LGM_SaveUserInfoMsg;
                        // Passes the Cognito flag and the service's current AuthToken along with
                        // the user record.
                        this._loginAuth.BookKeep(resultUserInfo, IsCognitoLoginEnabled, _loginAuth.AuthToken);
                        return true;
                    }
                }
                _errorMsg = loginRequest.Message;
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Login failed for {0} because of exception {1} ", Username, ex.Message), EventLogEntryType.Error);

                _errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Completes an ADFS sign-in without calling the login service: it builds the LoginInfo
        /// locally, publishes it and registers IFDGData like IsLoginSuccess, then navigates
        /// immediately on the calling thread.
        /// </summary>
        public void OnADFSLoginSuccess(string sessionID, string userName, string pwd, string firstName, string lastName, long authLevelID, string userRoleNames)
        {
            // Goes through the property setter, which also re-evaluates the OK command.
            this.Username = userName;
            LoginInfo userInfo = new LoginInfo
            {
                SessionID = sessionID,
                Username = userName.TrimStart().TrimEnd(),
                Password = HelperFunctions.Base64Encode(pwd),
                LastLogInTime = DateTime.Now,
                Firstname = firstName,
                Lastname = lastName,
                AuthorityLevelID = authLevelID,
                TeamID = "-1",
                UserRoleNames = userRoleNames
            };
            this.LastLogInTime = userInfo.LastLogInTime.Value;
            Application.Current.Properties["loginInfo"] = userInfo;
            //Register OBTARO Data After Login
            this._container.RegisterType<IFDGData, OBTAROData>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(_container, userInfo));

            // Book-keeps as a non-Cognito login with no auth token.
            this._loginAuth.BookKeep(userInfo, false, null);

            ApplicationCommands.NavigateCommand.Execute(new Tuple<string, object>(RegionNames.ContentRegion, new Uri(ViewNames.MyRoutesView, UriKind.Relative)));
            // Publishes "User: " plus the username here, whereas the standard login publishes the
            // first name alone.
            this._eventAggregator.GetEvent<UserNameEvent>().Publish("User: " + this.Username);
            this._eventAggregator.GetEvent<HeaderNameEvent>().Publish("MY ROUTES");
            Messenger.Default.Send<string>(Username, "LoggedIn");
            Logger.Log(string.Format("Login successful for {0} ", Username), EventLogEntryType.Information);
        }

        private void ExecuteCloseError()
        {
            this.ShowLoginError = false;
        }

        /// <summary>
        /// Clears any earlier email so the forgot-password form opens empty.
        /// </summary>
        private void LoadForgotPasswordView()
        {
            EmailId = string.Empty;
            // The view is registered with the region before the navigation request so the name
            // "ForgotPasswordView" can resolve.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _manager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ForgotPasswordView));
                _manager.RequestNavigate(RegionNames.ContentRegion, new Uri("ForgotPasswordView", UriKind.Relative));

            }));
        }

        private void ValidateUserEmail()
        {
            var isValidEmail = Regex.IsMatch(EmailId, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            if (isValidEmail)
            {
                // A well-formed address is also checked with the service; both kinds of failure
                // show the same invalid-email message.
                if (_loginAuth.ValidateEmailWithCognito(EmailId.ToString()))
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        _manager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(ResetPasswordView));
                        _manager.RequestNavigate(RegionNames.ContentRegion, new Uri("ResetPasswordView", UriKind.Relative));

                    }));
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        this.IsBusy = true;
                        this.ShowLoader = false;
                        CustomMessageBoxView.Show(Resources.LG_InvalidEmailMsg, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                        this.ShowLoader = true;
                        this.IsBusy = false;
                    }));
                }
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.IsBusy = true;
                    this.ShowLoader = false;
                    CustomMessageBoxView.Show(Resources.LG_InvalidEmailMsg, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                    this.ShowLoader = true;
                    this.IsBusy = false;
                }));
            }
        }

        /// <summary>
        /// Checks the inputs in a fixed order and reports only the first failure: all fields
        /// filled, passwords equal, length at least 8, then an upper-case letter, a lower-case
        /// letter and a digit. For example "abcdefg1" has length 8 but no upper-case letter, so the
        /// upper-case message is shown and the service is not called.
        /// </summary>
        public void SendResetPassword(string newPassword, string confirmPassword, string verificationCode)
        {
            // Whitespace-only input counts as missing, so "   " for any of the three fields shows
            // the required-fields message.
            if (String.IsNullOrWhiteSpace(newPassword) || String.IsNullOrWhiteSpace(confirmPassword) || string.IsNullOrWhiteSpace(verificationCode))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    this.IsBusy = true;
                    this.ShowLoader = false;
                    CustomMessageBoxView.Show(Resources.LG_AllFieldsRequired, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                    this.ShowLoader = true;
                    this.IsBusy = false;
                }));
            }
            else
            {
                // The comparison is ordinal and case-sensitive, so "Secret12" and "secret12" count
                // as a mismatch.
                if (!newPassword.Equals(confirmPassword))
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        this.IsBusy = true;
                        this.ShowLoader = false;
                        CustomMessageBoxView.Show(Resources.LG_PasswordMismatch, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                        this.ShowLoader = true;
                        this.IsBusy = false;
                    }));
                }
                else
                {
                    if (newPassword != string.Empty)
                    {
                        // Length counts UTF-16 characters, so the minimum is 8 characters, not 8
                        // bytes.
                        if (newPassword.Length < 8)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                this.IsBusy = true;
                                this.ShowLoader = false;
                                CustomMessageBoxView.Show(Resources.LG_PasswordLengthErr, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                                this.ShowLoader = true;
                                this.IsBusy = false;
                            }));
                        }
                        else
                        {
                            // char.IsUpper and char.IsLower accept any Unicode letter of that
                            // case, not just A to Z and a to z.
                            var hasUpperChar = newPassword.Any(char.IsUpper);
                            if (!hasUpperChar)
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    this.IsBusy = true;
                                    this.ShowLoader = false;
                                    CustomMessageBoxView.Show(Resources.LG_PasswordUppercaseErr, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                                    this.ShowLoader = true;
                                    this.IsBusy = false;
                                }));
                            }
                            else
                            {
                                var hasLowerChar = newPassword.Any(char.IsLower);
                                if (!hasLowerChar)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        this.IsBusy = true;
                                        this.ShowLoader = false;
                                        CustomMessageBoxView.Show(Resources.LG_PasswordLowerCaseErr, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                                        this.ShowLoader = true;
                                        this.IsBusy = false;
                                    }));
                                }
                                else
                                {
                                    // char.IsNumber accepts any Unicode numeric character, not
                                    // only 0 to 9.
                                    var hasNum = newPassword.Any(char.IsNumber);
                                    if (!hasNum)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            this.IsBusy = true;
                                            this.ShowLoader = false;
                                            CustomMessageBoxView.Show(Resources.LG_PasswordNumErr, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                                            this.ShowLoader = true;
                                            this.IsBusy = false;
                                        }));
                                    }
                                    else
                                    {
                                        // Uses the EmailId validated earlier, not a parameter,
                                        // together with the new password and code.
                                        if (_loginAuth.ResetPassword(EmailId, newPassword, verificationCode))
                                        {
                                            // Both actions are queued at Background priority and
                                            // run in order, so the success message is queued
                                            // before the return to LoginView.
                                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                            {
                                                this.IsBusy = true;
                                                this.ShowLoader = false;
                                                CustomMessageBoxView.Show(Resources.LG_PasswordUpdatedMsg, Resources.Alert_Btn, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                                                this.ShowLoader = true;
                                                this.IsBusy = false;
                                            }));
                                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                            new Action(() =>
                                            {
                                                _manager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(LoginView));
                                                _manager.RequestNavigate(RegionNames.ContentRegion, new Uri("LoginView", UriKind.Relative));
                                            }));
                                        }
                                        else
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                            {
                                                this.IsBusy = true;
                                                this.ShowLoader = false;
                                                // Passes an empty string where the other dialogs
                                                // pass the cancel button text.
                                                CustomMessageBoxView.Show(Resources.LG_InvalidVerificationCodeErr, Resources.LG_MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, "");
                                                this.ShowLoader = true;
                                                this.IsBusy = false;
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers LoginView with the content region and then navigates to it, queued on the
        /// dispatcher like the other view switches.
        /// </summary>
        private void LoadLoginView()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    _manager.RegisterViewWithRegion(RegionNames.ContentRegion, typeof(LoginView));
                    _manager.RequestNavigate(RegionNames.ContentRegion, new Uri("LoginView", UriKind.Relative));
                }));
        }

        /// <summary>
        /// Clearing both fields also disables the OK command through the setters.
        /// </summary>
        private void ExecuteLoginCancel()
        {
            this.Username = string.Empty;
            this.Password = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region ADFS Login Provider
        /// <summary>
        /// Exchanges the ADFS token request for user details; a successful call with a null result
        /// does nothing, and a failed call stores the message and shows it on the dispatcher.
        /// </summary>
        public void GetADFSUserDetails(List<KeyValuePair<string, string>> tokenRequest)
        {
            OBTAROApiResult<ADFSUserInfo> adfsUserInfo = _loginAuth.GetADFSUserDetails(tokenRequest);
            if (adfsUserInfo.Success)
            {
                ADFSUserInfo userInfo = adfsUserInfo.Result;
                if (userInfo != null)
                {
                    // The ADFS flow supplies no password, so an empty string is passed, and
                    // authorityLevelID must have a value here.
                    this.OnADFSLoginSuccess(userInfo.sssID, userInfo.userName, string.Empty, userInfo.fname, userInfo.lname, userInfo.authorityLevelID.Value, userInfo.userRoleNames);
                }
            }
            else
            {
                _errorMsg = adfsUserInfo.Message;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        this.ProgressContent = Resources.LGM_AuthenticationDone;
                        this.ShowLoader = false;
                        // Uses the caption from the TextResource file rather than the login
                        // Resources caption used by the other dialogs.
                        CustomMessageBoxView.Show(_errorMsg, TordeLio.OBTAROModule.Login.Resources.ResourcesFiles.TextResource.MessageBoxCaption, MessageBoxButton.OKCancel, Resources.OK_Btn, -1, Resources.Cancel_Btn);
                        this.ShowLoader = true;
                        this.IsBusy = false;
                    }));
            }
        }
        #endregion
    }
}
