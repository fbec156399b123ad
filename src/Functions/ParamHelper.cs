/*
 * Turns a NameValueCollection into URL-encoded form content; a key with several values becomes
 * that many pairs, for example a=1&a=2.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;

namespace SybeFen.Functions
{
    public static class ParamHelper
    {
        public static FormUrlEncodedContent ToFormUrlEncodedContent(this NameValueCollection param) =>
            new FormUrlEncodedContent(param.AllKeys.SelectMany(key => param.GetValues(key)
                .Select(value => new KeyValuePair<string, string>(key, value))));
    }
}
