/*
 * Enumerates four periods numbered from 1 and maps each to display text, either through a switch
 * or through its Description attribute for a list of value and text pairs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace SybeFen.Functions.Enums
{
    public enum Periods
    {
        [Description("Günde bir")]
        OnceADay = 1,
        [Description("Saatte bir")]
        OnceAnHour = 2,
        [Description("12 Saatte bir")]
        EveryTwelveHours = 3,
        [Description("Haftada bir")]
        OnceAWeek = 4
    }

    public static class PeriodsHelper
    {
        /// <summary>
        /// Cases are ordered differently from the declaration, but each returns its own member's
        /// attribute text; 0 or any value above 4 returns an empty string.
        /// </summary>
        public static string MyToString(this Periods type)
        {
            switch (type)
            {
                case Periods.OnceAnHour:
                    return "Saatte bir";
                case Periods.EveryTwelveHours:
                    return "12 Saatte bir";
                case Periods.OnceADay:
                    return "Günde bir";
                case Periods.OnceAWeek:
                    return "Haftada bir";
                default:
                    return "";
            }
        }

        public static ArrayList PeriodsToArrayList()
        {
            Type type = typeof(Periods);
            ArrayList items = new ArrayList();
            foreach (var field in Enum.GetValues(type))
            {
                // Entries come out in numeric order, so OnceAnHour (2) follows OnceADay (1) rather
                // than appearing in order of period length; Item2 falls back to the member name
                // when no Description exists.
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
