/*
 * Static, process-wide store for the login token, machine identifiers and a storage total; Program
 * sets the token, MAC address and drive serial at startup.
 */
namespace SybeFen.Models
{
    public static class AuthData
    {
        public static string Token { get; set; }
        public static string MacAddress { get; set; }
        public static string DriveSerialNumber { get; set; }
        public static long TotalDocumentStorageSize { get; set; }
    }
}
