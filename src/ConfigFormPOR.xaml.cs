/*
 * Edits the POR item rules in a data grid and writes them back to Configuration as strings.
 * LoadPORItems parses each stored string of the form availability:"pattern":reaction:"value" into
 * a PORItemDataGrid row, and SavePORItems turns the rows, sorted by Order, back into that form.
 * The two combo box sources pair each availability and reaction enum value with a display string
 * from the window's resources. The grid edits the same list objects that LoadPORItems returned, so
 * OK only has to cast ItemsSource back and save it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.DirectoryServices;

using System.Text.RegularExpressions;

namespace RalbeTo
{
    public class PORItemDataGrid
    {
        public int Order { get; set; }
        public POR.PORItem.PORAvailability Availability { get; set; }
        public string MatchExp
        {
            get 
            {
                return matchExp; 
            }
            set
            {
                matchExp = value; 
            }
        }
        /// <summary>
        /// A row built with the parameterless constructor matches everything until a pattern is
        /// entered.
        /// </summary>
        private string matchExp = ".*";

        public BusyBehaviorType ReactionType { get; set; }
        public string Value { get; set; }
    }

    public class PORItemReactionTypeEnum
    {
        public BusyBehaviorType Key { get; set; }
        public string Value { get; set; }
    }
    public class PORItemAvailabilityEnum
    {
        public POR.PORItem.PORAvailability Key { get; set; }
        public string Value { get; set; }
    }

    public partial class ConfigFormPOR : Window
    {
        private Configuration config;

        public ConfigFormPOR()
        {
            try
            {
                InitializeComponent();

                config = new Configuration();
                // Statement order matters: if a resource lookup or a load throws here, the catch
                // skips every later line, which leaves the grid unfilled and OK enabled.
                cmbAvailability.ItemsSource = LoadPORItemAvailabilityEnum();
                cmbPORAction.ItemsSource = LoadPORItemReactionEnum();
                PORItems.ItemsSource = LoadPORItems();
                // OK is disabled when the item list comes from GPO, so edits in the grid cannot be
                // saved.
                cmdOk.IsEnabled = config.PORItems.Source == ConfigSource.GPO ? false : true;
            }
            catch (Exception ex)
            {
                Logger.Log("Config POR: " + ex.ToString());
            }
        }

        private List<PORItemDataGrid> LoadPORItems()
        {
            List<PORItemDataGrid> PORItems = new List<PORItemDataGrid>();
            try
            {
                int order = 0;
                foreach (string porItem in config.PORItems.Value)
                {
                    // Order advances before parsing, so a skipped rule still uses up its number:
                    // if rule two is bad, rules one and three get 10 and 30.
                    order = order + 10;

                    try
                    {
                        // Splits on colons that are followed by an even number of double quotes up
                        // to the end, which means colons outside quotes. Example: 1:".*:x":2:"123"
                        // gives 1, ".*:x", 2 and "123".
                        string[] Fields = Regex.Split(porItem, @"\:(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)");
                        for (int i = 0; i <= Fields.Length - 1; i++)
                        {
                            // Strips one surrounding quote pair from quoted fields; an empty field
                            // stays empty.
                            if (Fields[i].StartsWith("\""))
                            {
                                // A field made of a single quote character gives a length of -1
                                // here and throws, so that rule is skipped.
                                Fields[i] = Fields[i].Substring(1, Fields[i].Length - 2);
                            }
                        }

                        // Fields are availability, match pattern, reaction and value, in that order.
                        // Fewer than four fields, or a field that is not a number, throws; that rule
                        // is logged and skipped, and the later ones still load.
                        POR.PORItem.PORAvailability Availability = (POR.PORItem.PORAvailability)Convert.ToInt32(Fields[0]);
                        string MatchExp = Fields[1];
                        // The enum casts accept any integer, whether or not it names a defined
                        // member.
                        BusyBehaviorType ReactionType = (BusyBehaviorType)Convert.ToInt32(Fields[2]);
                        string Value = Fields[3];
                        PORItems.Add(new PORItemDataGrid()
                        {
                            Order = order,
                            Availability = Availability,
                            MatchExp = MatchExp,
                            ReactionType = ReactionType,
                            Value = Value
                        });

                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Config POR: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Config POR: " + ex.ToString());
            }

            return PORItems;
        }
        private string[] SavePORItems(List<PORItemDataGrid> PORItems)
        {
            // The array is sized to the row count before the loop fills it in sorted order.
            string[] aPORItems = new string[PORItems.Count];

            try
            {
                int arrIndex = 0;
                // OrderBy is stable, so rows that share an Order value keep their list order.
                foreach (PORItemDataGrid porItem in PORItems.OrderBy(o => o.Order).ToList())
                {
                    // Writes the same layout that LoadPORItems reads, quoting the pattern and the
                    // value so that colons inside them survive the split.
                    aPORItems[arrIndex] = (int)porItem.Availability + @":""" + porItem.MatchExp + @""":" + (int)porItem.ReactionType + @":""" + porItem.Value + @"""";
                    arrIndex++;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Config POR: " + ex.ToString());
            }

            return aPORItems;
        }

        private List<PORItemReactionTypeEnum> LoadPORItemReactionEnum()
        {
            // FindResource throws when a key is missing, which ends the constructor's setup at
            // that point.
            return new List<PORItemReactionTypeEnum>() 
            {
                    new PORItemReactionTypeEnum() { Key = BusyBehaviorType.Forward, Value = this.FindResource("busyBehaviorForward").ToString() }, 
                    new PORItemReactionTypeEnum() { Key = BusyBehaviorType.VoiceMail, Value = this.FindResource("busyBehaviorVoiceMail").ToString() }, 
                    new PORItemReactionTypeEnum() { Key = BusyBehaviorType.Busy, Value = this.FindResource("busyBehaviorBusy").ToString() } 
            };
        }
        /// <summary>
        /// Each entry pairs an availability value with its resource text; the Offline entry uses
        /// the availabilityAppearOffline key.
        /// </summary>
        private List<PORItemAvailabilityEnum> LoadPORItemAvailabilityEnum()
        {
            return new List<PORItemAvailabilityEnum>() 
            {
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.None, Value = this.FindResource("availabilityNone").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.Free, Value = this.FindResource("availabilityFree").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.FreeIdle, Value = this.FindResource("availabilityFreeIdle").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.Busy, Value = this.FindResource("availabilityBusy").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.BusyIdle, Value = this.FindResource("availabilityBusyIdle").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.TemporaryAway, Value = this.FindResource("availabilityTemporaryAway").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.Away, Value = this.FindResource("availabilityAway").ToString() }, 
                new PORItemAvailabilityEnum() { Key = POR.PORItem.PORAvailability.Offline, Value = this.FindResource("availabilityAppearOffline").ToString() }
            };
        }

        /* === Event Handlers === */
        #region Event Handlers

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // The cast holds because ItemsSource was set to the List that LoadPORItems returned.
            config.PORItems.Value = SavePORItems((List<PORItemDataGrid>)PORItems.ItemsSource);

            this.DialogResult = true;
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }


        #endregion
    }
}
