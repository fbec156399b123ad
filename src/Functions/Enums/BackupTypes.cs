/*
 * Defines the two backup modes and turns them into display text, either through a fixed switch or
 * by reading each member's Description attribute to build a list of value and text pairs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using SybeFen.Models;

namespace SybeFen.Functions.Enums
{
    public enum BackupTypes
    {
        [Description("Tek")]
        Only = 1,
        [Description("Versiyonla")]
        WithVersion = 2
    }

    public static class BackupTypesHelper
    {
        /// <summary>
        /// Returns the same text as the member's Description attribute; any undeclared value,
        /// including the default 0, gives an empty string.
        /// </summary>
        public static string MyToString(this BackupTypes type)
        {
            switch (type)
            {
                case BackupTypes.Only:
                    return "Tek";
                case BackupTypes.WithVersion:
                    return "Versiyonla";
                default:
                    return "";
            }
        }

        public static ArrayList BackupTypesToArrayList()
        {
            Type type = typeof(BackupTypes);
            ArrayList items = new ArrayList();
            foreach (var field in Enum.GetValues(type))
            {
                // Item2 is the member's Description text, or its name when the attribute is
                // missing, so Only yields "Tek"; entries follow ascending numeric order from
                // Enum.GetValues.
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
