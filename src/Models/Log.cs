using System;

namespace SybeFen.Models
{
    /// <summary>
    /// One entry of the portal's action log; TypeId is the icon index of the action list.
    /// </summary>
    public class Log
    {
        public string Type { get; set; }
        public string Content { get; set; }
        public DateTime EntryDate { get; set; }
        public int TypeId { get; set; }
    }
}
