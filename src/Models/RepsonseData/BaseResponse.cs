namespace SybeFen.Models.RepsonseData
{
    /// <summary>
    /// The portal's answer to a JSON request.
    /// </summary>
    public class BaseResponse
    {
        public bool Status { get; set; }
        public object Data { get; set; }
        public string Message { get; set; }
    }
}
