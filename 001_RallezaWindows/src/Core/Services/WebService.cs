using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The client of the company's API (bearer token, base InternalApiPath) and of the sign-in
    /// server. Callers block on these calls, so every await uses ConfigureAwait(false). Failures
    /// are logged and give null, false or empty; a cancelled token propagates.
    /// </summary>
    public class WebService
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Enums travel by name, dates as UTC ISO text; DateParseHandling.None keeps date-like
        /// text in string properties (notification CreatedAt) as sent.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            DateParseHandling = DateParseHandling.None
        };

        private readonly string _accessToken;
        private readonly string _internalApiPath;

        public WebService(string accessToken, string internalApiPath)
        {
            _accessToken = accessToken;
            _internalApiPath = WithSlash(internalApiPath);
        }

        private static string WithSlash(string path) => path == null || path.EndsWith("/") ? path : path + "/";

        #region Static: connection tests, sign-in, downloads, alerts

        /// <summary>
        /// Item2 is the identity server's path (App.config IdentityPath) when its discovery
        /// document answers, otherwise the error text.
        /// </summary>
        public static Task<Tuple<bool, string>> TestIdentityConnection() =>
            TestConnection(ConfigurationManager.AppSettings["IdentityPath"], ".well-known/openid-configuration");

        /// <summary>
        /// Item2 is the API's path (App.config InternalApiPath) when it answers, otherwise the
        /// error text.
        /// </summary>
        public static Task<Tuple<bool, string>> TestInternalApiConnection() =>
            TestConnection(ConfigurationManager.AppSettings["InternalApiPath"], "ping");

        private static async Task<Tuple<bool, string>> TestConnection(string basePath, string route)
        {
            try
            {
                basePath = WithSlash(basePath);
                using (var response = await Http.GetAsync(basePath + route).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return Tuple.Create(true, basePath);
                    }

                    return Tuple.Create(false, $"{basePath}{route}: {(int)response.StatusCode} {response.ReasonPhrase}");
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TestConnection {Path} failed", basePath);
                return Tuple.Create(false, e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// OAuth2 password grant at {identityPath}connect/token. A refusal names its
        /// TokenResultCode in error_description; any other invalid_grant is a wrong password, and
        /// anything else Unknown. Never a null tuple.
        /// </summary>
        public static async Task<Tuple<TokenResultCode, Token>> GetToken(string login, string password, string identityPath)
        {
            try
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password",
                    ["username"] = login,
                    ["password"] = password
                });
                using (var response = await Http.PostAsync(WithSlash(identityPath) + "connect/token", form).ConfigureAwait(false))
                {
                    var body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    if (response.IsSuccessStatusCode)
                    {
                        var token = new Token
                        {
                            AccessToken = (string)body["access_token"],
                            ExpiresIn = (int?)body["expires_in"] ?? 0
                        };
                        return Tuple.Create(TokenResultCode.Success, token);
                    }

                    var error = (string)body["error"];
                    var description = (string)body["error_description"];
                    Log.Warning("GetToken refused: {Error} {Description}", error, description);
                    if (Enum.TryParse(description, out TokenResultCode code) && code != TokenResultCode.Success)
                    {
                        return Tuple.Create(code, (Token)null);
                    }

                    return Tuple.Create(error == "invalid_grant" ? TokenResultCode.IncorrectPassword : TokenResultCode.Unknown, (Token)null);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "GetToken failed");
                return Tuple.Create(TokenResultCode.Unknown, (Token)null);
            }
        }

        /// <summary>
        /// The bytes at url (the avatar); null on failure.
        /// </summary>
        public static async Task<byte[]> DownloadFile(string url, CancellationToken ct)
        {
            try
            {
                using (var response = await Http.GetAsync(url, ct).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "DownloadFile {Url} failed", url);
                return null;
            }
        }

        /// <summary>
        /// Posts an alert to the API without a token (sign-in trouble has none yet).
        /// </summary>
        public static async Task<bool> SendAlert(DesktopAppAlertObject alert)
        {
            try
            {
                var url = WithSlash(ConfigurationManager.AppSettings["InternalApiPath"]) + "alerts";
                using (var response = await Http.PostAsync(url, JsonContent(alert)).ConfigureAwait(false))
                {
                    return Succeeded(response, "alerts");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "SendAlert failed");
                return false;
            }
        }

        #endregion

        #region Plumbing

        private static StringContent JsonContent(object body) =>
            new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");

        private static bool Succeeded(HttpResponseMessage response, string route)
        {
            if (!response.IsSuccessStatusCode)
            {
                Log.Warning("WebService {Route} answered {Status}", route, (int)response.StatusCode);
            }

            return response.IsSuccessStatusCode;
        }

        private async Task<HttpResponseMessage> Send(HttpMethod method, string route, HttpContent content, CancellationToken ct)
        {
            var request = new HttpRequestMessage(method, _internalApiPath + route) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            return await Http.SendAsync(request, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends and reads the JSON answer as T; default(T) on any failure but cancellation.
        /// </summary>
        private async Task<T> Call<T>(HttpMethod method, string route, HttpContent content, CancellationToken ct)
        {
            try
            {
                using (var response = await Send(method, route, content, ct).ConfigureAwait(false))
                {
                    if (!Succeeded(response, route))
                    {
                        return default(T);
                    }

                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(text, JsonSettings);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "WebService {Route} failed", route);
                return default(T);
            }
        }

        private Task<T> Get<T>(string route, CancellationToken ct) => Call<T>(HttpMethod.Get, route, null, ct);

        /// <summary>
        /// Posts and tells whether the server accepted it; false on any failure but cancellation.
        /// </summary>
        private async Task<bool> Post(string route, HttpContent content, CancellationToken ct)
        {
            try
            {
                using (var response = await Send(HttpMethod.Post, route, content, ct).ConfigureAwait(false))
                {
                    return Succeeded(response, route);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "WebService {Route} failed", route);
                return false;
            }
        }

        /// <summary>
        /// A file as multipart form data (field "file"); null when it can't be read.
        /// </summary>
        private static MultipartFormDataContent FileContent(string path)
        {
            try
            {
                byte[] bytes;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    bytes = memory.ToArray();
                }

                return new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", Path.GetFileName(path) } };
            }
            catch (Exception e)
            {
                Log.Error(e, "Can't read {Path} for upload", path);
                return null;
            }
        }

        #endregion

        #region User, projects, periods

        /// <summary>
        /// Server UTC now. The callers' token is a time limit, so cancellation also gives null.
        /// </summary>
        public async Task<DateTime?> GetServerDate(CancellationToken ct = default)
        {
            try
            {
                var date = await Get<DateTime?>("date", ct).ConfigureAwait(false);
                return date.HasValue ? DateTime.SpecifyKind(date.Value, DateTimeKind.Utc) : (DateTime?)null;
            }
            catch (OperationCanceledException)
            {
                Log.Warning("GetServerDate cancelled");
                return null;
            }
        }

        public Task<UserInfo> GetUserInfo() => Get<UserInfo>("user", CancellationToken.None);

        /// <summary>
        /// Projects with their tasks and today's durations.
        /// </summary>
        public Task<List<ProjectDailyItem>> GetProjects() => Get<List<ProjectDailyItem>>("projects", CancellationToken.None);

        /// <summary>
        /// Projects plus the week's periods; currentPeriodId is the running period, if any.
        /// </summary>
        public Task<ProjectInfoWeeklyWithPeriodsResponse> GetProjectsWithPeriods(Guid? currentPeriodId, CancellationToken ct) =>
            Get<ProjectInfoWeeklyWithPeriodsResponse>(
                "projects/weekly" + (currentPeriodId.HasValue ? "?currentPeriodId=" + currentPeriodId.Value : ""), ct);

        public Task<WeeklyPeriodsResponse> GetWeeklyPeriods() => Get<WeeklyPeriodsResponse>("periods/weekly", CancellationToken.None);

        public Task<string> GetAvatarUrlOrDefault(CancellationToken ct) => Get<string>("user/avatar", ct);

        /// <summary>
        /// Stores the user's Windows time-zone id on the server.
        /// </summary>
        public Task<bool> ChangeTimeZone(string windowsTimeZoneId, CancellationToken ct) =>
            Post("user/timezone", JsonContent(new { TimeZoneId = windowsTimeZoneId }), ct);

        /// <summary>
        /// Uploads New and Deleted tasks; returns the server's copies of the New ones (with their
        /// server Id, matched by InternalId), or null on failure.
        /// </summary>
        public Task<List<NoteClientModel>> SendNotes(List<NoteClientModel> notes, CancellationToken ct = default) =>
            Call<List<NoteClientModel>>(HttpMethod.Post, "notes", JsonContent(notes), ct);

        /// <summary>
        /// Uploads period chunks; the server keeps them by ChunkId, so resending is harmless.
        /// </summary>
        public Task<bool> SendPeriods(List<PeriodV2> periods, CancellationToken ct = default) =>
            Post("periods", JsonContent(periods), ct);

        public Task<bool> UploadScreenshot(Guid periodId, ScreenshotFileUploadToInternalApiModel file, CancellationToken ct = default) =>
            Post("screenshots/" + periodId, JsonContent(file), ct);

        public Task<bool> SendBreakPeriod(BreakPeriod period, CancellationToken ct = default) =>
            Post("breaks/periods", JsonContent(period), ct);

        public Task<bool> SendEvents(List<DesktopEventApiModel> events, CancellationToken ct = default) =>
            Post("events", JsonContent(events), ct);

        public Task<bool> SendUsbDrives(UsbDrivesModel drives, CancellationToken ct = default) =>
            Post("usb-drives", JsonContent(drives), ct);

        /// <summary>
        /// Manual time. The server's validation errors come back as they are; any other failure
        /// gives an empty failed result, never null.
        /// </summary>
        public async Task<ApiResultWithValidation> AddManualTime(AddManualTimeApiRequest request)
        {
            try
            {
                using (var response = await Send(HttpMethod.Post, "manualtime", JsonContent(request), CancellationToken.None).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var result = JsonConvert.DeserializeObject<ApiResultWithValidation>(text, JsonSettings);
                        if (result != null)
                        {
                            return result;
                        }
                    }

                    Log.Warning("AddManualTime answered {Status}", (int)response.StatusCode);
                    return ApiResultWithValidation.WithErrors();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "AddManualTime failed");
                return ApiResultWithValidation.WithErrors();
            }
        }

        #endregion

        #region Settings and breaks

        public Task<SettingsModel> GetSettings(CancellationToken ct) => Get<SettingsModel>("settings", ct);

        /// <summary>
        /// The user's notification choices and language; false when the server refuses them.
        /// </summary>
        public Task<bool> UpdateAppSettings(DesktopAppSettings settings, CancellationToken ct = default) =>
            Post("settings/app", JsonContent(settings), ct);

        public Task<UserBreaksResponse> GetUserBreaks(CancellationToken ct) => Get<UserBreaksResponse>("breaks", ct);

        #endregion

        #region Notifications

        /// <summary>
        /// Throws on failure (the caller catches it), so a failure never reads as zero.
        /// </summary>
        public async Task<int> GetUnreadNotificationsCount(CancellationToken ct)
        {
            using (var response = await Send(HttpMethod.Get, "notifications/unread/count", null, ct).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        public Task<List<RallezaRegularNotificationApiModel>> GetUnreadNotifications(string language, CancellationToken ct) =>
            Get<List<RallezaRegularNotificationApiModel>>("notifications/unread?language=" + Uri.EscapeDataString(language ?? ""), ct);

        /// <summary>
        /// One page (the first is 1) of read notifications, newest first.
        /// </summary>
        public Task<PagedList<RallezaRegularNotificationApiModel>> GetReadNotifications(int page, string language, CancellationToken ct = default) =>
            Get<PagedList<RallezaRegularNotificationApiModel>>(
                $"notifications/read?page={page}&language={Uri.EscapeDataString(language ?? "")}", ct);

        public Task<bool> MarkNotification(string id, bool isRead, CancellationToken ct = default) =>
            Post($"notifications/{Uri.EscapeDataString(id)}/mark?isRead={(isRead ? "true" : "false")}", null, ct);

        public Task<bool> UnsubscribeNotification(string id, CancellationToken ct = default) =>
            Post($"notifications/{Uri.EscapeDataString(id)}/unsubscribe", null, ct);

        /// <summary>
        /// The websocket address (ws://) that pushes notifications, one JSON message each.
        /// </summary>
        public Task<NotificationNegotiateResponseApiModel> NegotiateNotifications(CancellationToken ct = default) =>
            Call<NotificationNegotiateResponseApiModel>(HttpMethod.Post, "notifications/negotiate", null, ct);

        #endregion

        #region Reports

        /// <summary>
        /// start and end are calendar days in the user's zone; an empty projects list means all.
        /// </summary>
        public Task<SummaryReportResponse> SummaryReport(DateTime start, DateTime end, List<Guid> projects, List<string> options, CancellationToken ct)
        {
            var query = new SummaryReportQuery
            {
                // Marked UTC so the day is sent as it is, not shifted by the PC's zone.
                SDate = DateTime.SpecifyKind(start.Date, DateTimeKind.Utc),
                EDate = DateTime.SpecifyKind(end.Date, DateTimeKind.Utc),
                Projects = string.Join(",", projects ?? new List<Guid>()),
                Options = string.Join(",", options ?? new List<string>())
            };
            return NullWhenCancelled(Call<SummaryReportResponse>(HttpMethod.Post, "reports/summary", JsonContent(query), ct));
        }

        /// <summary>
        /// reportType is worked-time, idle-time or out-of-limit-time; an empty projects list
        /// means all.
        /// </summary>
        public Task<MonthlyProReportResponse> MonthlyProReport(int month, int year, List<Guid> projects, string reportType, CancellationToken ct)
        {
            var request = new MonthlyReportRequest
            {
                Month = month,
                Year = year,
                Projects = string.Join(",", projects ?? new List<Guid>()),
                Type = reportType
            };
            return NullWhenCancelled(Call<MonthlyProReportResponse>(HttpMethod.Post, "reports/monthly", JsonContent(request), ct));
        }

        /// <summary>
        /// The report windows take a cancelled report as no report.
        /// </summary>
        private static async Task<T> NullWhenCancelled<T>(Task<T> call) where T : class
        {
            try
            {
                return await call.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Information("Report cancelled");
                return null;
            }
        }

        #endregion

        #region Files and support

        /// <summary>
        /// Uploads a log file (yesterday's); the result is only logged by the caller.
        /// </summary>
        public async Task<bool> UploadLogFile(string path)
        {
            var content = FileContent(path);
            return content != null && await Post("logs", content, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Uploads the diagnostics archive; returns the stored blob path that a support request
        /// names, or null.
        /// </summary>
        public async Task<string> UploadDiagnostics(string filePath, CancellationToken ct = default)
        {
            var content = FileContent(filePath);
            return content == null ? null : await Call<string>(HttpMethod.Post, "diagnostics", content, ct).ConfigureAwait(false);
        }

        public Task<bool> SendSupportRequest(SupportRequestApiModel request, CancellationToken ct = default) =>
            Post("support", JsonContent(request), ct);

        #endregion
    }
}
