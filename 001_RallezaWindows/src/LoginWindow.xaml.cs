/*
 * Signs the user in, either automatically from the saved login model when the window loads or from
 * the login and password the user types, and then hands off to MainWindow. Both paths probe the
 * identity and internal API services; a probe's Item2 is a service path on success and error text
 * on failure, so after a failed probe the paths configured in app settings are used. A successful
 * sign-in saves the login, token and an early expiry through SecureSevice, replaces the shared
 * App.WebService and App.Clock, resets cached storage fields in the saved settings and opens
 * MainWindow. Errors are logged through Serilog and shown either in the error label or in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using Serilog;

// ReSharper disable PossibleNullReferenceException

namespace Ralleza.Windows
{
    /// <summary>
    /// Логика взаимодействия для LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow
    {
        /// <summary>
        /// Set the first time the login box gets focus, so its placeholder text is cleared only
        /// once and anything typed later is kept.
        /// </summary>
        private bool _loginFlag;
        /// <summary>
        /// Same one-time clearing for the password box.
        /// </summary>
        private bool _pswdFlag;

        public LoginWindow()
        {
            // A failure while loading the XAML is logged as fatal and not rethrown, so the
            // constructor still returns.
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                Log.Fatal(e, "unhandled exception");
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the sign-in button and is also called from TbLogin_KeyUp with a null event
        /// argument, which is never read here. The placeholder texts "Login" and "enter pass" count
        /// as empty, so TryLogin reports an empty field and does not send them.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            StartLoadingAnimation();

            string login = TbLogin.Text == "Login" ? "" : TbLogin.Text;
            string pswd = TbPswd.Password == "enter pass" ? "" : TbPswd.Password;
            await TryLogin(login, pswd);
            // TryLogin catches its own exceptions, so the spinner is hidden after every attempt,
            // failed ones included.
            StopLoadingAnimation();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // PrepareLoginWindow runs synchronously and blocks on network calls, and when
                // saved credentials succeed it may hide or close this window.
                StartLoadingAnimation();

                PrepareLoginWindow();

                Lbl_Version.Content = DeploymentService.GetPublishedVersion().ToString();

                StopLoadingAnimation();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }
        }

       
        private void TbForgot_Click(object sender, RoutedEventArgs e)
        {
            // AppPath is joined to the relative path with no separator, so the setting must end
            // with a slash.
            System.Diagnostics.Process.Start(
                ConfigurationManager.AppSettings["AppPath"] + "Account/ForgotPassword/");
        }

        private void BtnContactUs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string login = TbLogin.Text == "Login"
                    ? ""
                    : TbLogin.Text;

                string baseUrl = ConfigurationManager.AppSettings["WebsiteBaseUrl"];
                // Falls back to "en" when no language has been saved.
                string language = SettingsService.Get().Language ?? "en";
                string appVersion = DeploymentService.GetPublishedVersion().ToString();

                var fields = new Dictionary<string, string>
                {
                    { "subject", WebUtility.UrlEncode($"I have a question about the Garroza desktop app [Windows] [{appVersion}]") }
                };

                // The email field is added only when the user has typed a login.
                if (!string.IsNullOrEmpty(login))
                {
                    fields.Add("email", WebUtility.UrlEncode(login));
                }

                System.Diagnostics.Process.Start($"{baseUrl}/{language}/home/support?{string.Join("&", fields.Select(x => x.Key + "=" + x.Value))}");
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Contact us failed");
            }
        }

        private void TbLogin_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_loginFlag) return;
            var control = sender as TextBox;

            control.Text = string.Empty;

            _loginFlag = true;
        }

        private void TbPswd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clear is a null-conditional call, so a sender of another type only sets the flag.
            if (_pswdFlag) return;
            var control = sender as PasswordBox;

            control?.Clear();

            _pswdFlag = true;
        }

        private void TbLogin_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter starts a sign-in; every other key is ignored.
            if (e.Key != System.Windows.Input.Key.Return) return;
            Button_Click(sender, null);
        }

        private void LoginWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Dragging goes through a helper on the native window handle, so the window can be
                // moved by pressing the left button anywhere that raises this event.
                RallezaHelper.DragMove(new WindowInteropHelper(this).Handle);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }
        }

        /// <summary>
        /// Tries to sign in from the saved login model without user input. It returns early and
        /// leaves the form for manual entry when nothing is saved, Remember is off, or the saved
        /// login or password is empty. Otherwise it either reuses the saved token or requests a new
        /// one with the saved password, and both routes end in MainWindow.
        /// </summary>
        private void PrepareLoginWindow()
        {
            try
            {
                SecureSevice.LoginModel loginModel = SecureSevice.SafeLoad();

                if (loginModel == null) return;

                if (!loginModel.Remember) return;

                if (string.IsNullOrEmpty(loginModel.Login) || string.IsNullOrEmpty(loginModel.Password))
                {
                    return;
                }

                // This method is synchronous, so each async service call below is forced to
                // complete through AsyncHelpers.RunSync.
                Tuple<bool, string> testApiResult = AsyncHelpers.RunSync(() => WebService.TestInternalApiConnection());
                if (!testApiResult.Item1)
                {
                    Log.Warning(
                        "PrepareLoginWindow() TestInternalApiConnection Failed {Err}. Will use default app path",
                        testApiResult.Item2);
                }

                // When the probe succeeds Item2 is the API path; when it fails Item2 is error
                // text, so the configured InternalApiPath is used.
                string internalApiPath = testApiResult.Item1
                    ? testApiResult.Item2
                    : ConfigurationManager.AppSettings["InternalApiPath"];

                // The two flags exclude each other, and both are false when there is no token or
                // no expiry. A token already past its stored expiry is still reused when the API
                // probe failed, so the app can open without reaching the server; when the API
                // answers, an expired token leads to a fresh sign-in instead.
                bool loginValidByDate = !string.IsNullOrEmpty(loginModel.TokenV2) &&
                                        loginModel.ExpiresDateV2.HasValue &&
                                        loginModel.ExpiresDateV2.Value > App.Clock.UtcNow;

                bool loginExpiredByDate = !string.IsNullOrEmpty(loginModel.TokenV2) &&
                                          loginModel.ExpiresDateV2.HasValue &&
                                          loginModel.ExpiresDateV2.Value <= App.Clock.UtcNow;

                if (loginValidByDate || (loginExpiredByDate && !testApiResult.Item1))
                {
                    // Hidden before the blocking calls below; the catch block shows it again if
                    // any of them throws.
                    Hide();

                    WebService webClient = new WebService(loginModel.TokenV2, internalApiPath);
                    App.WebService = webClient;

                    // The server-date request gets a 5000 ms cancellation; when it returns no
                    // value, App.Clock starts from local DateTime.UtcNow instead of server time.
                    var cts = new CancellationTokenSource();
                    cts.CancelAfter(5000);

                    DateTime? serverDateUtc =
                        AsyncHelpers.RunSync(() => webClient.GetServerDate(cts.Token));

                    if (!serverDateUtc.HasValue)
                    {
                        Log.Warning("ServerDate is null {now}", DateTime.UtcNow);
                        App.Clock = new CustomClock(DateTime.UtcNow, TimeZoneInfo.Local, true);
                    }
                    else
                    {
                        Log.Information(
                            "ServerDate Set {LocalTime} {CurrentCulture}",
                            serverDateUtc,
                            System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName);

                        App.Clock = new CustomClock(serverDateUtc.Value, TimeZoneInfo.Local, false);
                    }

                    MainWindow mainWindow = new MainWindow(false);
                    this.Close();
                    mainWindow.Show();
                }
                else
                {
                    // Reached when the saved token is missing, or expired while the API is
                    // reachable: a new token is requested with the saved password, using the
                    // identity path from the probe or the configured IdentityPath.
                    Tuple<bool, string> testIdentityResult =
                        AsyncHelpers.RunSync(() => WebService.TestIdentityConnection());
                    if (!testIdentityResult.Item1)
                    {
                        Log.Warning(
                            "PrepareLoginWindow() TestIdentityConnection Failed {Err}. Will use default app path",
                            testIdentityResult.Item2);
                    }
                    string idSrvPath = testIdentityResult.Item1
                                            ? testIdentityResult.Item2
                                            : ConfigurationManager.AppSettings["IdentityPath"];
                    
                    var tokenResult = AsyncHelpers.RunSync(() =>
                    WebService.GetToken(loginModel.Login, loginModel.Password,
                        idSrvPath));
                    var token = tokenResult?.Item2;
                    // Only a missing token is checked here, so any result code without a token
                    // shows the invalid-password message and leaves the form open for manual
                    // sign-in.
                    if (token == null)
                    {
                        AddErrorMessage(Locale.Login_Invalid_login_or_password);
                        return;
                    }

                    // The saved expiry is one day earlier than the token's own: an ExpiresIn of
                    // 86400 seconds stores an expiry equal to the current clock time, so the next
                    // start requests a new token.
                    DateTime expireDate = App.Clock.UtcNow.AddSeconds(tokenResult.Item2.ExpiresIn);

                    SecureSevice.LoginModel newModel = new SecureSevice.LoginModel();
                    newModel.Login = loginModel.Login;
                    newModel.Password = loginModel.Password;
                    newModel.Remember = loginModel.Remember;
                    newModel.TokenV2 = token.AccessToken;
                    newModel.ExpiresDateV2 = expireDate.AddDays(-1);
                    // The old record is deleted before the new one is saved; the password and
                    // Remember flag are carried over unchanged.
                    SecureSevice.Delete();
                    SecureSevice.SafeSave(newModel);

                    // Passes the internal API path chosen above, which is the configured one when
                    // the probe failed.
                    LoginComplete(token, internalApiPath);
                }
            }
            catch (Exception ex)
            {
                // Any failure brings the hidden window back and shows the error text in a message
                // box.
                Show();
                string message =
                    string.Format(Locale.Login_Cant_load_data_on_login_window, ex.Message);
                Log.Fatal(ex, "unhandled exception");
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Checks the input, probes the identity service, requests a token and, on Success, saves
        /// the login model and calls LoginComplete. Each failure code listed in the first switch
        /// ends with a message in the error label.
        /// </summary>
        private async Task TryLogin(string login, string pswd)
        {
            try
            {
                // Empty fields are reported before any network call.
                if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(pswd))
                {
                    AddErrorMessage(Locale.Login_Login_or_password_is_empty);
                    return;
                }

                Tuple<bool, string> testConnectionResult = await WebService.TestIdentityConnection();
                if (!testConnectionResult.Item1)
                {
                    // A failed identity probe sends an alert with the login and the probe's error
                    // text before the message is shown.
                    AlertService.SendLoginAlert(login, testConnectionResult.Item2);
                    AddErrorMessage(Locale.Login_Cannot_connect_to_the_server);
                    return;
                }
                string idSrvPath = testConnectionResult.Item2;
                
                Tuple<TokenResultCode, Token> tokenResult =
                    await WebService.GetToken(login, pswd, idSrvPath);
                var tokenResultCode = tokenResult.Item1;
                var token = tokenResult.Item2;
                // Failure codes return early with a localized message, and Unknown shows the same
                // text as a failed connection. Codes listed in neither switch reach default and do
                // nothing.
                switch (tokenResultCode)
                {
                    case TokenResultCode.IncorrectPassword:
                        AddErrorMessage(Locale.Login_Invalid_login_or_password);
                        return;

                    case TokenResultCode.UserIsDeleted:
                        AddErrorMessage(Locale.Login_UserIsDeleted);
                        return;

                    case TokenResultCode.UserIsNotMemberOfAnyCompany:
                        AddErrorMessage(Locale.Login_JoinCompanyRequestWaitingForApproval);
                        return;

                    case TokenResultCode.UserCantTrackTime:
                        AddErrorMessage(Locale.Login_UserCantTrackTime);
                        return;

                    case TokenResultCode.CompanyHold:
                        AddErrorMessage(Locale.Your_subscription_is_on_hold);
                        return;

                    case TokenResultCode.Unknown:
                        AddErrorMessage(Locale.Login_Cannot_connect_to_the_server);
                        return;
                }

                switch (tokenResultCode)
                {
                    case TokenResultCode.Success:
                        {
                            try
                            {
                                IoService.CreateDir();

                                SecureSevice.LoginModel storedLogin =
                                    SecureSevice.SafeLoad();

                                // Local data is cleared only when a different account was saved
                                // before; the same login, or no saved record, keeps it.
                                if (storedLogin?.Login != null)
                                {
                                    if (storedLogin.Login != login)
                                    {
                                        IoService.ClearData();
                                    }
                                }

                                // Here the saved expiry is three days early: an ExpiresIn of
                                // 604800 seconds (seven days) is stored as four days from now,
                                // after which PrepareLoginWindow requests a new token.
                                var expireDate = App.Clock.UtcNow.AddSeconds(token.ExpiresIn);

                                // The password is kept only when Remember is checked, which is
                                // what lets PrepareLoginWindow sign in again on the next start.
                                SecureSevice.LoginModel newModel = new SecureSevice.LoginModel
                                {
                                    Login = login,
                                    Password = CbxRemember.IsChecked == true ? pswd : null,
                                    Remember = CbxRemember.IsChecked == true,
                                    TokenV2 = token.AccessToken,
                                    ExpiresDateV2 = expireDate.AddDays(-3)
                                };

                                SecureSevice.Delete();
                                SecureSevice.SafeSave(newModel);
                            }
                            catch (Exception e)
                            {
                                // A failure to prepare the data folder or save the login model is
                                // only logged and does not stop the sign-in.
                                Log.Fatal(e, "unhandled exception");
                            }

                            // Stopped before LoginComplete, which blocks on network calls;
                            // Button_Click stops it again afterwards, setting the same values.
                            StopLoadingAnimation();


                            // Item2 is the error text when the probe fails, so the configured path is
                            // used then, as on auto sign-in.
                            var testApiResult = await WebService.TestInternalApiConnection();

                            LoginComplete(token, testApiResult.Item1 ? testApiResult.Item2 : ConfigurationManager.AppSettings["InternalApiPath"]);
                            break;
                        }

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                string message =
                    string.Format(Locale.Login_Cant_load_data_on_login_window, ex.Message);
                Log.Fatal(ex, "unhandled exception");
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Finishes a sign-in with a token: replaces the shared App.WebService, sets App.Clock from
        /// server time, refreshes user details in the saved settings and swaps this window for
        /// MainWindow. An empty access token is raised as an exception so the catch block shows
        /// this window again.
        /// </summary>
        private void LoginComplete(Token token, string internalApiPath)
        {
            try
            {
                Hide();

                if (string.IsNullOrEmpty(token?.AccessToken))
                {
                    throw new NullReferenceException("AccessToken");
                }

                WebService webClient = new WebService(token.AccessToken, internalApiPath);

                App.WebService = webClient;

                // No cancellation token is passed here, unlike the saved-token path; when no date
                // comes back, App.Clock starts from local DateTime.UtcNow.
                DateTime? serverDateUtc = AsyncHelpers.RunSync(() => webClient.GetServerDate());

                if (!serverDateUtc.HasValue)
                {
                    Log.Warning("ServerDate is null {now}", DateTime.UtcNow);
                    App.Clock = new CustomClock(DateTime.UtcNow, TimeZoneInfo.Local, false);
                }
                else
                {
                    Log.Information(
                        "ServerDate Set {LocalTime} {CurrentCulture}",
                        serverDateUtc,
                        System.Threading.Thread.CurrentThread.CurrentCulture.EnglishName);

                    App.Clock = new CustomClock(serverDateUtc.Value, TimeZoneInfo.Local, true);
                }

                UserInfo userInfo = null;
                // A user-info failure is only logged, and the saved email and name then become
                // null.
                try
                {
                    userInfo = AsyncHelpers.RunSync(() => webClient.GetUserInfo());
                }
                catch (Exception e)
                {
                    Log.Error(e, "LoginWindow get user info failed");
                }

                // Falls back to SettingsService.Default when nothing is stored. The SAS and
                // storage fields are reset to null on every sign-in, so values from an earlier
                // session are not kept.
                var settings = SettingsService.Get() ?? SettingsService.Default;
                
                settings.SasUri = null;
                settings.SasUriV2 = null;
                settings.SasUriExparedDate = null;
                settings.StorageInfo = null;
                settings.UserEmail = userInfo?.UserName;
                settings.UserName = userInfo?.FullName;
                
                SettingsService.Save(settings);

                // Here MainWindow is shown before this window closes.
                MainWindow mainWindow = new MainWindow(false);
                mainWindow.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Show();
                Log.Fatal(ex, "unhandled exception");
            }
        }

        /// <summary>
        /// Shows the overlay rectangle and the spinning image together; StopLoadingAnimation
        /// reverses the same three properties, using Hidden so the layout keeps their space.
        /// </summary>
        private void StartLoadingAnimation()
        {
            recLoading.Visibility = Visibility.Visible;
            imgLoading.Spin = true;
            imgLoading.Visibility = Visibility.Visible;
        }

        private void StopLoadingAnimation()
        {
            imgLoading.Visibility = Visibility.Hidden;
            imgLoading.Spin = false;
            recLoading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the given text as is.
        /// </summary>
        private void AddErrorMessage(string message)
        {
            // No code in this class hides the label again, so a later message just replaces the
            // text.
            LbLoginEror.Text = message;
            LbLoginEror.Visibility = Visibility.Visible;
        }
    }
}
