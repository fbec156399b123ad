/*
 * Prepares a FluentFTP async client before use: host and credentials come from a JSON Token,
 * timeouts are long, transfers use EPSV and binary mode with UTF-8, and client logging goes
 * through Serilog into CustomLogSink. AggregateAsync folds a sequence with an asynchronous step,
 * one item at a time.
 */
using FluentFTP;
using Newtonsoft.Json;
using Serilog;
using Serilog.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using SybeFen.Functions.Log;
using SybeFen.Models;
using SybeFen.Models.Dtos;

namespace SybeFen.Functions.Ftp
{
    public static class FtpConfig
    {
        public static void ConfigureConnection(this AsyncFtpClient client)
        {

            // The later MinimumLevel call replaces the earlier one, so only Error and Fatal events
            // reach CustomLogSink.
            Serilog.Core.Logger logger = new LoggerConfiguration()
                .MinimumLevel.Warning()
                .MinimumLevel.Error()
                .WriteTo.Sink(new CustomLogSink())
                .CreateLogger();

            Microsoft.Extensions.Logging.ILogger myLogger = new SerilogLoggerFactory(logger).CreateLogger("FTP");

            // The token is decoded and parsed anew on each call and supplies host, user name and
            // password.
            var token = JsonConvert.DeserializeObject<Token>(BaseEncHelper.Decode());

            client.Host = token.FtpHost;
            client.Credentials = new NetworkCredential(token.FtpUserName, token.FtpPass);

            // Values are milliseconds: 1000*60*10 is 600,000 ms, ten minutes to connect, and the
            // read limits allow twenty minutes.
            client.Config.ConnectTimeout = 1000 * 60 * 10;
            client.Config.ReadTimeout = 1000 * 60 * 20;
            client.Config.DataConnectionConnectTimeout = 1000 * 60 * 10;
            client.Config.DataConnectionReadTimeout = 1000 * 60 * 20;
            client.Config.SocketKeepAlive = true;

            client.Logger = new FluentFTP.Logging.FtpLogAdapter(myLogger);

            client.Config.EncryptionMode = FtpEncryptionMode.None;
            client.Config.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            client.Config.ValidateAnyCertificate = false;
            client.Config.TransferChunkSize = 65536;

            client.Config.DataConnectionEncryption = true;
            client.Config.DataConnectionType = FtpDataConnectionType.EPSV;

            client.Encoding = Encoding.UTF8;

            client.Config.UploadRateLimit = 0; // 0 sınırsız hız demektir.
            client.Config.UploadDataType = FtpDataType.Binary; //Yükleme Dosya Tipi
        }

        /// <summary>
        /// Awaits func for each item in turn, passing each result into the next call; an empty
        /// source returns seed unchanged, and an exception from func ends the fold.
        /// </summary>
        public static async Task<TAccumulate> AggregateAsync<TSource, TAccumulate>(this IEnumerable<TSource> source, TAccumulate seed, Func<TAccumulate, TSource, Task<TAccumulate>> func)
        {
            TAccumulate result = seed;
            foreach (TSource item in source)
            {
                result = await func(result, item);
            }
            return result;
        }
    }
}
