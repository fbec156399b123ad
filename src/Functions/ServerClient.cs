/*
 * Talks to a configured server over HTTP. It logs in and checks tokens against the Auth endpoints,
 * sends form or JSON requests to the Server endpoints, uploads log files, and appends to several
 * local log files in a temp folder. Each instance owns one HttpClient whose auth and macAddr
 * default headers are copied from AuthData once, at construction. Login and TokenControl store a
 * returned token in AuthData and the registry. SendAsync unpacks the server's status/data/message
 * envelope into a tuple, and other calls reduce that to a bool. Failures are reported through
 * SetLog, which writes a local line and then posts the entry to the server.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SybeFen.Models;
using SybeFen.Models.RepsonseData;

namespace SybeFen.Functions
{
    public class ServerClient
    {
        private readonly string _loginPath, _basePath;
        private const int AppMode = 3;
        /// <summary>
        /// One client per ServerClient, so the default headers added in the constructor go out with
        /// every request this instance sends.
        /// </summary>
        private readonly HttpClient _http = new HttpClient();

        /// <summary>
        /// Read from app settings on every access; a missing key yields null, and the
        /// concatenations then produce bare relative prefixes such as "Auth/".
        /// </summary>
        public static string ServerUrl => ConfigurationManager.AppSettings["ServerUrl"];

        public ServerClient()
        {
            _loginPath = ServerUrl + "Auth/";
            _basePath = ServerUrl + "Server/";

            // The ten-minute limit applies to every call on this client, including multipart log
            // uploads.
            _http.Timeout = TimeSpan.FromMinutes(10);

            // A header is added only if AuthData holds a non-empty value when the object is built,
            // so a token stored later by Login does not reach this instance's headers.
            if (!_http.DefaultRequestHeaders.Contains("auth"))
            {
                if (!string.IsNullOrEmpty(AuthData.Token))
                    _http.DefaultRequestHeaders.Add("auth", string.IsNullOrEmpty(AuthData.Token) ? "" : AuthData.Token);
            }
            if (!_http.DefaultRequestHeaders.Contains("macAddr"))
                if (!string.IsNullOrEmpty(AuthData.MacAddress))
                    _http.DefaultRequestHeaders.Add("macAddr", string.IsNullOrEmpty(AuthData.MacAddress) ? "" : AuthData.MacAddress);
        }

        /// <summary>
        /// Returns 0 when the body is null or reports status false, 1 after the token is stored,
        /// and 2 for any exception, such as a network error, bad JSON or a missing token field.
        /// </summary>
        public async Task<int> Login(string path, FormUrlEncodedContent content)
        {
            try
            {
                HttpResponseMessage resp = await _http.PostAsync(_loginPath + path, content);
                string jsonData = await resp.Content.ReadAsStringAsync();
                dynamic data = JsonConvert.DeserializeObject(jsonData);

                // A body with no status field compares null to false, which is not equal, so it
                // goes on to read the token.
                if (data == null || data?.status == false)
                    return 0;

                AuthData.Token = data?.token.ToString();
                // The token is written to HKCU\Software\CloudService under the value name Token.
                Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\" + @"Software\" + @"CloudService\", "Token", AuthData.Token);
                return 1;
            }
            catch (Exception e)
            {
                SetLog(Enums.LogType.Error, $"[Login] - ({Helper.GetExceptionInner(e)})");
                return 2;
            }
        }

        /// <summary>
        /// Posts form content, which may be null, and returns true only when the body parses and
        /// status is true; only in that case is the parsed dynamic object passed to onData.
        /// </summary>
        public async Task<bool> ServerReq(string path, FormUrlEncodedContent content = null, Action<dynamic> onData = null)
        {
            try
            {
                HttpResponseMessage resp = await _http.PostAsync(_basePath + path, content);
                // Sizes come from the Content-Length headers and fall back to 0 bytes when a
                // length is unknown.
                string requestSize = Helper.FormatBytes(content?.Headers.ContentLength ?? 0);
                string responseSize = Helper.FormatBytes(resp.Content?.Headers.ContentLength ?? 0);
                // Requests to SetLog are left out of the size log so that log traffic does not
                // fill it.
                if (!path.Equals("SetLog"))
                    WriteTempLog($"{Helper.DateCultureInfoTr(DateTime.Now)} [{requestSize}] - [{responseSize}] - {path}");
                string jsonData = await resp.Content.ReadAsStringAsync();
                dynamic data = JsonConvert.DeserializeObject(jsonData, jsonSettings);

                if (data == null)
                    return false;

                // The cast throws if status is missing. The catch below then logs the error and
                // returns false.
                if (!(bool)data.status)
                {
                    WriteServiceResponseToTempLog($@"{DateTime.Now} - {path} - {JsonConvert.SerializeObject(data)}");
                    return false;
                }

                onData?.Invoke(data);
                return true;
            }
            catch (Exception e)
            {
                // A failing SetLog request returns true without calling SetLog, since calling it
                // would post yet another SetLog request from inside the failure path.
                if (path.Equals("SetLog")) return true;

                SetLog(Enums.LogType.Error, "[ServerReq] Path: " + path + " Mesaj: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses object as the result type, so only the success flag matters. Exceptions from
        /// SendAsync, such as network errors, become a logged false.
        /// </summary>
        public async Task<bool> ServerReq(string path, object data)
        {
            try
            {
                return (await SendAsync<object>(path, data)).isSuccess;
            }
            catch (Exception e)
            {
                SetLog(Enums.LogType.Error, "[ServerReq] Path: " + path + " Mesaj: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the ServerReq overloads, this method has no catch, so transport and parse
        /// exceptions reach the caller. The tuple holds the content, a success flag, and an empty
        /// string or the failure message.
        /// </summary>
        public async Task<(TResult, bool isSuccess, string)> SendAsync<TResult>(
            string path,
            object data,
            CancellationToken token = default(CancellationToken)
        ) where TResult : class, new()
        {
            await Helper.WaitNetworkAsync(1);

            HttpRequestMessage request = new HttpRequestMessage(
                HttpMethod.Post,
                _basePath + path
            );

            // The payload is sent as UTF-8 JSON; null data becomes the literal body "null".
            request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

            HttpResponseMessage response = await _http
                .SendAsync(request, token)
                .ConfigureAwait(false);

            string responseBody = await response.Content.ReadAsStringAsync();

            // A non-2xx status skips parsing and returns through the status/reason branch at the
            // end.
            if (response.IsSuccessStatusCode)
            {
                // The size line is written only when both the request and response lengths are
                // known.
                if (response.Content.Headers.ContentLength != null)
                {
                    if (request.Content.Headers.ContentLength != null)
                    {
                        string requestSize = Helper.FormatBytes(request.Content.Headers.ContentLength.Value);
                        string responseSize = Helper.FormatBytes(response.Content.Headers.ContentLength.Value);
                        if (!path.Equals("SetLog"))
                            WriteTempLog($"{Helper.DateCultureInfoTr(DateTime.Now)} [{requestSize}] - [{responseSize}] - {path}");
                    }
                }

                // The body must follow the BaseResponse envelope, whose Status decides success and
                // whose Data holds the payload.
                BaseResponse responseData = JsonConvert.DeserializeObject<BaseResponse>(responseBody, jsonSettings);
                if (responseData.Status)
                {
                    Type type = typeof(TResult);

                    // When status is true but Data is null, the caller gets a fresh default
                    // TResult, not null.
                    TResult responseContent = new TResult();

                    if (responseData.Data != null)
                    {
                        // A generic list such as List<Item> is rebuilt from a JArray; every other
                        // type is rebuilt through a JObject.
                        if (type.GetInterface("IList") != null && type.IsGenericType)
                        {
                            responseContent = JArray.FromObject(responseData.Data).ToObject<TResult>();
                        }
                        else
                        {
                            responseContent = JObject.FromObject(responseData.Data).ToObject<TResult>();
                        }
                    }

                    return (responseContent, true, "");
                }

                WriteServiceResponseToTempLog($"{DateTime.Now} - {path} - {responseData.Message}");
                return (null, false, responseData.Message);
            }

            WriteServiceResponseToTempLog($"{DateTime.Now} - {path} [{response.StatusCode}] - {response.ReasonPhrase}");
            // For example, a 404 yields the message "NotFound - Not Found".
            return (null, false, $"{response.StatusCode} - {response.ReasonPhrase}");
        }

        /// <summary>
        /// Uploads the file as multipart field "file" under its own file name. Errors are logged
        /// rather than thrown, and the file is kept in that case.
        /// </summary>
        public async Task SendLogFile(
            string filePath,
            bool deleteFile = true,
            CancellationToken token = default(CancellationToken)
        )
        {
            await Helper.WaitNetworkAsync(1);
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (MultipartFormDataContent content = new MultipartFormDataContent())
                using (StreamContent streamContent = new StreamContent(fileStream))
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    content.Add(streamContent, "file", Path.GetFileName(filePath));

                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _basePath + "SaveLogFile");
                    request.Content = content;
                    HttpResponseMessage response = await _http.SendAsync(request, token).ConfigureAwait(false);
                    // A non-2xx reply throws here, so control jumps to the catch and the file is
                    // not deleted.
                    response.EnsureSuccessStatusCode();

                    string responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        BaseResponse responseData = JsonConvert.DeserializeObject<BaseResponse>(responseBody, jsonSettings);
                        // The file is deleted only when the server confirms and deleteFile is set.
                        // On any failure the file stays so a later upload can retry it. Its stream
                        // is closed first, since a file still open for reading cannot be deleted.
                        if (responseData.Status && deleteFile)
                        {
                            fileStream.Dispose();
                            File.Delete(filePath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SetLog(Enums.LogType.Error, $"An error occurred while sending the log file. ({Helper.GetExceptionInner(e)})");
            }
        }

        /// <summary>
        /// Returns false at once when there is no token. Otherwise it posts an empty request to
        /// Auth/TokenControl, relying on the default headers, and blocks on .Result while the send
        /// runs.
        /// </summary>
        public async Task<bool> TokenControl()
        {
            try
            {
                if (string.IsNullOrEmpty(AuthData.Token))
                    return false;

                HttpResponseMessage resp = _http.SendAsync(new HttpRequestMessage(HttpMethod.Post, _loginPath + "TokenControl")).Result;
                string jsonData = await resp.Content.ReadAsStringAsync();
                dynamic data = JsonConvert.DeserializeObject(jsonData, jsonSettings);

                // A non-empty token in the reply replaces the stored one in memory and in the
                // registry.
                if (!string.IsNullOrEmpty((string)data.token))
                {
                    AuthData.Token = data?.token.ToString();
                    Microsoft.Win32.Registry.SetValue(
                        @"HKEY_CURRENT_USER\" + @"Software\" + @"CloudService\",
                        "Token",
                        AuthData.Token);
                }

                // A reply that has no status field counts as valid; only null data or an explicit
                // false status gives false.
                return data != null && data.status != false;
            }
            catch (Exception e)
            {
                SetLog(Enums.LogType.Error, $"[GIRISKONTROL] - ({Helper.GetExceptionInner(e)})");
                return false;
            }
        }

        /// <summary>
        /// Appends one line to local.log in a Torneria folder under the temp path. It swallows
        /// every error, so logging never throws into callers.
        /// </summary>
        public static void WriteTempLog(string message)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), "Torneria");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                File.AppendAllLines(Path.Combine(folder, "local.log"), new[] { message });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps failed server replies apart in ServiceResponse.log. Path.GetTempPath ends with a
        /// separator, so plain concatenation forms a valid folder path.
        /// </summary>
        private static void WriteServiceResponseToTempLog(string message)
        {
            try
            {
                string path = Path.GetTempPath() + "Torneria";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                File.AppendAllLines(path + "/ServiceResponse.log", new[] { message });
            }
            catch (Exception)
            {
            }
        }

        public static void ProgramTemp(string message)
        {
            try
            {
                // Lines containing "====" are written without a timestamp, while all other lines
                // get a date prefix.
                string date = (message.Contains("====")
                    ? ""
                    : Helper.DateCultureInfoTr(DateTime.Now) + " - ");
                string path = Path.GetTempPath() + "Torneria";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                File.AppendAllLines(path + "/Program.log", new[] { date + message });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like ProgramTemp, but every line is timestamped and goes to errors.log.
        /// </summary>
        public static void ErrorTemp(string message)
        {
            try
            {
                string date = Helper.DateCultureInfoTr(DateTime.Now) + " - ";
                string path = Path.GetTempPath() + "Torneria";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                File.AppendAllLines(path + "/errors.log", new[] { date + message });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// As an async void method it cannot be awaited by callers. The local line is written
        /// first, so the entry survives even if posting fails. Posting errors are caught and
        /// recorded only locally.
        /// </summary>
        public async void SetLog(Enums.LogType type, string message, bool sendServer = true)
        {
            try
            {
                WriteTempLog($@"{Helper.DateCultureInfoTr(DateTime.Now)} [{Enum.GetName(typeof(Enums.LogType), type)}] - {message}");

                if (sendServer)
                {
                    var data = new
                    {
                        type,
                        message,
                        date = Helper.DateCultureInfoTr(DateTime.Now)
                    };

                    // The path is "SetLog", so SendAsync skips its own size line for this request.
                    await SendAsync<object>("SetLog", data);
                }
            }
            catch (Exception e)
            {
                WriteTempLog($@"{Helper.DateCultureInfoTr(DateTime.Now)} - {e.Message}");
            }
        }

        /// <summary>
        /// Posts the JSON body "null". Exceptions from SendAsync are not caught here.
        /// </summary>
        public async Task<bool> IsWorkedFtp()
        {
            return (await SendAsync<object>("IsWorkedFtp", null)).isSuccess;
        }

        /// <summary>
        /// Shared by every parse in this class; dates in replies are converted to local time.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Local
        };
    }
}
