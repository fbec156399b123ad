/*
 * Pairs a numeric Limit with a StorageUnit enum value.
 */
using SybeFen.Functions.Enums;

namespace SybeFen.Models.Dtos
{
    public class Package
    {
        public long Limit { get; set; }
        public StorageUnit StorageUnit { get; set; }
    }
}
