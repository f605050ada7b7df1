/*
 * Parses reaction rules from strings of four colon-separated fields (availability code, caller ID
 * expression, reaction type, value) into PORItem objects, then picks the first rule that fits a
 * caller and an availability. A field may be double-quoted so that a colon inside it does not
 * split it. A malformed string is logged and skipped, and the other strings are still parsed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RalbeTo
{
    public class POR
    {

        /// <summary>
        /// Kept in input order; Match scans from the start, so an earlier rule wins.
        /// </summary>
        public List<PORItem> Items = new List<PORItem>();

        public POR( ) { }
        public POR(string[] strPORItems)
        {
            try
            {
                // A null array makes the loop throw into the outer catch, leaving Items empty.
                foreach (string config in strPORItems)
                {
                    try
                    {
                        // Splits only at colons followed by an even number of quotes, that is,
                        // colons outside quotes: 3500:"a:b":1:x gives 3500, "a:b", 1 and x.
                        string[] items = Regex.Split(config, @"\:(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)");
                        for (int i = 0; i <= items.Length - 1; i++)
                        {
                            if (items[i].StartsWith("\""))
                            {
                                // Drops the first and last character on the assumption that the
                                // field ends with its closing quote, so "a:b" becomes a:b.
                                items[i] = items[i].Substring(1, items[i].Length - 2);
                            }
                        }
                        // Fields 0 and 2 must be integers and are cast to the enums without a
                        // range check. A string with fewer than four fields throws and is skipped;
                        // extra fields are ignored.
                        Items.Add(new PORItem((PORItem.PORAvailability)Convert.ToInt32(items[0]), items[1], (BusyBehaviorType)Convert.ToInt32(items[2]), items[3]));
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("PORItems: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// The first item whose availability is the user's (None matches any) and whose match
        /// expression matches the caller ID decides the reaction; null when no item does. An item
        /// with an invalid expression is logged and skipped.
        /// </summary>
        public PORItem Match(string strCallerID, PORItem.PORAvailability objAvailability)
        {
            foreach (PORItem objItem in Items)
            {
                try
                {
                    if ((objItem.Availability == PORItem.PORAvailability.None || objItem.Availability == objAvailability)
                        && Regex.IsMatch(strCallerID, objItem.MatchExp))
                    {
                        return objItem;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("POR: " + ex.ToString());
                }
            }
            return null;
        }

        #region Types
        public class PORItem
        {

            public PORItem() { }
            public PORItem(PORAvailability objAvailability, string strMatchExp,  BusyBehaviorType objReactionType, string strValue)
            {
                Availability = objAvailability;
                MatchExp = strMatchExp;
                ReactionType = objReactionType;
                Value = strValue;
            }

            /// <summary>
            /// The first field of a rule must hold one of these numbers; for example, 6500 gives
            /// Busy. In Match, None accepts any availability.
            /// </summary>
            public enum PORAvailability
            {
                None = 0,
                Free = 3500,
                FreeIdle = 5000,
                Busy = 6500,
                BusyIdle = 7500,
                DND = 9500,
                TemporaryAway = 12500,
                Away = 15500,
                Offline = 18500
            }
            public PORAvailability Availability;
            /// <summary>
            /// The default pattern matches any caller ID.
            /// </summary>
            public string MatchExp = ".*";
            public BusyBehaviorType ReactionType;
            public string Value = string.Empty;
        }
        #endregion
    }
}
