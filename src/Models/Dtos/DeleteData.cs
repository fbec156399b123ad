/*
 * Request data for a delete call. The form content carries only the lower-case key "id" and the
 * key "deleteType" holding the DeleteDataType name; DeletePath is not sent.
 */
using System.Collections.Specialized;
using System.Net.Http;
using SybeFen.Functions;
using SybeFen.Functions.Enums;

namespace SybeFen.Models.Dtos
{
    public class DeleteData
    {
        public int Id { get; set; }
        public string DeletePath { get; set; }
        public DeleteDataType DeleteDataType { get; set; }
        public FormUrlEncodedContent ToParamEncode()
        {
            return ParamHelper.ToFormUrlEncodedContent(new NameValueCollection
            {
                { nameof(Id).ToLower() , Id.ToString() },
                { "deleteType" , DeleteDataType.ToString() }
            });
        }
    }
}
