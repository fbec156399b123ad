/*
 * Turns the stored login token in AuthData back into text by Base64-decoding it and reading the
 * bytes as UTF-8.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using SybeFen.Functions.Enums;
using SybeFen.Models;

namespace SybeFen.Functions
{
    public class BaseEncHelper
    {
        public static string Decode()
        {
            var jwtToken = AuthData.Token;
            // Convert.FromBase64String throws if the token is null or is not valid Base64.
            var base64EncodedBytes = Convert.FromBase64String(jwtToken);
            var jsonToken = Encoding.UTF8.GetString(base64EncodedBytes);
            return jsonToken;
        }
    }
}
