using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SybeFen.Functions;
using SybeFen.Models;
using SybeFen.Models.Dtos;
using Xunit;

namespace SybeFen.Tests
{
    /// <summary>
    /// Reaches the stand-ins that stubs/services.sh starts: the portal on 127.0.0.1:5080 and the
    /// FTP server on 127.0.0.1:21.
    /// </summary>
    internal static class Stand
    {
        public const string Portal = "http://127.0.0.1:5080/";

        public static FormUrlEncodedContent Credentials(string password = "demo123") =>
            new NameValueCollection { { "userName", "demo" }, { "password", password } }.ToFormUrlEncodedContent();

        /// <summary>
        /// Sets the subscription through the stand-in's test-only route, signs in as the program
        /// does and hands the main window the new token.
        /// </summary>
        public static void SignIn(bool paid)
        {
            using (var http = new HttpClient())
                http.PostAsync(Portal + "Test/SetPaid?paid=" + paid, null).Result.EnsureSuccessStatusCode();
            Assert.Equal(1, new ServerClient().Login("Login", Credentials()).Result);
            Static("_token", JsonConvert.DeserializeObject<Token>(BaseEncHelper.Decode()));
        }

        public static void Static(string name, object value) =>
            typeof(CloudService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        /// <summary>
        /// Runs the action while the portal answers every request of the main window with a
        /// failure: its client is pointed at a route the stand-in does not serve.
        /// </summary>
        public static void PortalRefuses(Action action)
        {
            object client = typeof(CloudService).GetField("Client", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo basePath = typeof(ServerClient).GetField("_basePath", BindingFlags.NonPublic | BindingFlags.Instance);
            object held = basePath.GetValue(client);
            basePath.SetValue(client, Portal + "Unserved/");
            try { action(); }
            finally { basePath.SetValue(client, held); }
        }

        /// <summary>
        /// Runs the action while FTP connections fail: the token names a host where no FTP server
        /// listens.
        /// </summary>
        public static void FtpOffline(Action action)
        {
            string held = AuthData.Token;
            JObject token = JObject.Parse(BaseEncHelper.Decode());
            token["FtpHost"] = "127.0.0.2";
            AuthData.Token = Convert.ToBase64String(Encoding.UTF8.GetBytes(token.ToString()));
            try { action(); }
            finally { AuthData.Token = held; }
        }
    }
}
