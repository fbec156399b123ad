/*
 * Plain data for a service record: id, nullable entry and expiry dates, two status flags, and its
 * Package.
 */
using System;

namespace SybeFen.Models.Dtos
{
    public class Service
    {
        public int Id { get; set; }
        public DateTime? EntryDate { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public bool Status { get; set; }
        public bool StartService { get; set; }
        public Package ServicePackage { get; set; }
    }
}
