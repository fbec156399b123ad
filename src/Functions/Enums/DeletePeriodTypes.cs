/*
 * Enumerates the deletion-period choices None and FifteenDayLater and maps them to display text,
 * either through a fixed switch or through each member's Description attribute.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace SybeFen.Functions.Enums
{
    public enum DeletePeriodType
    {
        [Description("Olduğu gibi kalsın")]
        None = 0,
        [Description("15 Gün sonra otomatik sil")]
        FifteenDayLater = 1
    }

    public static class DeletePeriodTypeHelper
    {
        /// <summary>
        /// Each case returns the same text as its attribute; a cast value such as 2 matches no case
        /// and yields an empty string.
        /// </summary>
        public static string MyToString(this DeletePeriodType type)
        {
            switch (type)
            {
                case DeletePeriodType.None:
                    return "Olduğu gibi kalsın";
                case DeletePeriodType.FifteenDayLater:
                    return "15 Gün sonra otomatik sil";
                default:
                    return "";
            }
        }

        public static ArrayList DeletePeriodTypeToArrayList()
        {
            Type type = typeof(DeletePeriodType);
            ArrayList items = new ArrayList();
            foreach (var field in Enum.GetValues(type))
            {
                // Builds anonymous Item1 and Item2 pairs, with the reflected Description or the
                // member name, in value order None then FifteenDayLater.
                items.Add(new
                {
                    Item1 = field,
                    Item2 = (field.GetType().GetMember(field.ToString()).FirstOrDefault().GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute)?.Description ?? field.ToString()

                });
            }
            return items;
        }
    }
}
