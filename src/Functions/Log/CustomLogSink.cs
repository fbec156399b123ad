using Serilog.Core;
using Serilog.Events;

namespace SybeFen.Functions.Log
{
    /// <summary>
    /// Writes each FTP warning or error to the local error log.
    /// </summary>
    public class CustomLogSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            ServerClient.ErrorTemp($"[FTP] [{logEvent.Level}] {logEvent.RenderMessage()}" +
                                   (logEvent.Exception == null ? "" : $" ({Helper.GetExceptionInner(logEvent.Exception)})"));
        }
    }
}
