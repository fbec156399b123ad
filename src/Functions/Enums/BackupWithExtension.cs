/*
 * Names the two choices All and SelectedExtension and maps them to display text, both through a
 * switch and through Description attributes read by reflection for a list of pairs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace SybeFen.Functions.Enums
{
    public enum BackupWithExtension
    {
        [Description("Tüm Dosyalar")]
        All = 0,
        [Description("Seçili Uzantılar")]
        SelectedExtension = 1
    }

    public static class BackupWithExtensionHelper
    {
        /// <summary>
        /// The switch text has to be kept equal to the attributes by hand; values other than 0 and
        /// 1 fall to the default and return an empty string.
        /// </summary>
        public static string MyToString(this BackupWithExtension type)
        {
            switch (type)
            {
                case BackupWithExtension.All:
                    return "Tüm Dosyalar";
                case BackupWithExtension.SelectedExtension:
                    return "Seçili Uzantılar";
                default:
                    return "";
            }
        }

        public static ArrayList BackupWithExtensionToArrayList()
        {
            Type type = typeof(BackupWithExtension);
            ArrayList items = new ArrayList();
            foreach (var field in Enum.GetValues(type))
            {
                // Each entry pairs the boxed value with its Description, falling back to the
                // member name; All comes first because Enum.GetValues sorts by value.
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
