/*
 * Holds a single storage unit and gives its long and short names.
 */
namespace SybeFen.Functions.Enums
{
    public enum StorageUnit
    {
        /// <summary>
        /// Both helpers match only this value, 3; any other cast value returns an empty string.
        /// </summary>
        GigaByte = 3
    }

    public static class StorageUnitHelper
    {
        public static string MyLongToString(this StorageUnit storageUnit)
        {
            return storageUnit switch
            {
                StorageUnit.GigaByte => "GigaByte",
                _ => "",
            };
        }

        public static string MyShortToString(this StorageUnit storageUnit)
        {
            return storageUnit switch
            {
                StorageUnit.GigaByte => "GB",
                _ => "",
            };
        }
    }
}
