/*
 * Shows the stored run-command rules in a grid, lets the user edit them, and writes them back when
 * OK is pressed. The constructor fills the three combo-box sources and turns each colon-separated
 * rule string from Configuration into a RunCmdItemDataGrid row. cmdOk_Click serializes the rows
 * again through SaveRunCmdItems, ordered by Order, and replaces config.RunCmdItems.Value. Cancel
 * leaves that value untouched. Each rule string holds six fields: match value, match expression,
 * command, argument, type number and event number.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace RalbeTo
{
    /// <summary>
    /// Interaction logic for ConfigFormRunCmd.xaml
    /// </summary>
    public partial class ConfigFormRunCmd : Window
    {
        Configuration config;

        public ConfigFormRunCmd()
        {
            // Any failure here is logged and the window still opens, with the steps after the
            // failing one left undone.
            try
            {
                this.InitializeComponent();

                config = new Configuration();

                cmbMatchValue.ItemsSource = LoadRunCmdMatchValueEnum();
                cmbRunCmdType.ItemsSource = LoadRunCmdItemTypeEnum();
                cmbRunCmdEvent.ItemsSource = LoadRunCmdItemEventEnum();
                RunCmdItems.ItemsSource = LoadRunCmdItems();

                // When the rules come from GPO the OK button is disabled, so they cannot be saved
                // from this dialog and only Cancel closes it.
                cmdOk.IsEnabled = config.RunCmdItems.Source == ConfigSource.GPO ? false : true;
            }
            catch (Exception ex) { Logger.Log("Config RunCmd: " + ex.ToString()); }
        }

        /// <summary>
        /// Parses each stored rule string into a grid row. If an entry fails to parse, the error is
        /// logged and that entry is skipped; the later ones still load.
        /// </summary>
        private List<RunCmdItemDataGrid> LoadRunCmdItems()
        {
            List<RunCmdItemDataGrid> result = new List<RunCmdItemDataGrid>();

            try
            {
                // Rows get Order 10, 20, 30 and so on in stored sequence. SaveRunCmdItems sorts on
                // Order, so saving keeps this sequence unless the values are changed.
                int rowOrder = 0;
                string[] row;
                string strMatchValue, strMatchExp, strCommand, strArgument;
                RunCmdItem.RunCmdType objType;
                RunCmdItem.RunCmdEvent objEvent;

                foreach (string strItem in config.RunCmdItems.Value)
                {
                    rowOrder += 10;

                    try
                    {
                        // Split string with respect to double quotes
                        row = Regex.Split(strItem, "\\:(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

                        // Remove outer quotes
                        for (int i = 0; i <= row.Length - 1; i++)
                        {
                            // A part that starts with a quote is assumed to end with one, and one
                            // character is cut from each end; for example "" becomes empty and
                            // "a:b" becomes a:b. Only colons outside quotes split, because each
                            // split colon must be followed by an even number of quotes up to the
                            // end.
                            if (row[i].StartsWith("\"")) row[i] = row[i].Substring(1, row[i].Length - 2);
                        }

                        // Fewer than five parts, or a non-numeric type field, throws here and the
                        // inner catch skips the entry.
                        strMatchValue = row[0];
                        strMatchExp = row[1];
                        strCommand = row[2];
                        strArgument = row[3];
                        objType = (RunCmdItem.RunCmdType)Convert.ToInt32(row[4]);
                        // Five-field entries carry no event and default to CallingIn; only an
                        // exact six-part split reads the sixth field.
                        objEvent = RunCmdItem.RunCmdEvent.CallingIn;

                        if (row.Length == 6) objEvent = (RunCmdItem.RunCmdEvent)Convert.ToInt32(row[5]);

                        result.Add(new RunCmdItemDataGrid
                            {
                                Order = rowOrder,
                                MatchValue = strMatchValue,
                                MatchExp = strMatchExp,
                                CmdLine = strCommand,
                                CmdArg = strArgument,
                                CmdType = objType,
                                CmdEvent = objEvent
                            });
                    }
                    catch (Exception ex) { Logger.Log("Config RunCmd: " + ex.ToString()); }
                }
            }
            catch (Exception ex) { Logger.Log("Config RunCmd: " + ex.ToString()); }
            return result;
        }

        /// <summary>
        /// Builds one string per row in the layout LoadRunCmdItems reads: the four text fields
        /// quoted, then type and event as integers, e.g. "contact":"x":"cmd.exe":"/c":0:1. The
        /// array follows ascending Order, not list position, and rows with equal Order keep their
        /// list order because OrderBy is stable.
        /// </summary>
        private string[] SaveRunCmdItems(List<RunCmdItemDataGrid> RunCmdItems)
        {
            string[] strSaveValue = new string[RunCmdItems.Count];

            try
            {
                int i = 0;
                foreach (RunCmdItemDataGrid o in RunCmdItems.OrderBy(o => o.Order).ToList())
                {
                    strSaveValue[i] = "\"" + o.MatchValue + "\":\"" + o.MatchExp + "\":\"" + o.CmdLine + "\":\"" + o.CmdArg + "\":" + (int)o.CmdType + ":" + (int)o.CmdEvent;
                    i++;
                }
            }
            catch (Exception ex) { Logger.Log("Config RunCmd: " + ex.ToString()); }
            return strSaveValue;
        }

        /// <summary>
        /// Key and label pairs for the command-type combo box; only Cmd and URL are offered.
        /// </summary>
        private List<RunCmdItemTypeEnum> LoadRunCmdItemTypeEnum()
        {
            return new List<RunCmdItemTypeEnum>
            {
                new RunCmdItemTypeEnum { Key = RunCmdItem.RunCmdType.Cmd, Value = "Command Line" },
                new RunCmdItemTypeEnum { Key = RunCmdItem.RunCmdType.URL, Value = "URL" }
            };
        }

        /// <summary>
        /// Key and label pairs for the event combo box, with Unknown shown as Undefined.
        /// </summary>
        private List<RunCmdItemEventEnum> LoadRunCmdItemEventEnum()
        {
            return new List<RunCmdItemEventEnum>
            {
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.Unknown, Value = "Undefined" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.CallingIn, Value = "Calling In" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.CallingOut, Value = "Calling Out" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.Joining, Value = "Joining" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.Disconnected, Value = "Disconnected" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.ConnectedIn, Value = "Connected In" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.ConnectedOut, Value = "Connected Out" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.OnHold, Value = "OnHold" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.Resume, Value = "Resume" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.Transferring, Value = "Transferring" },
                new RunCmdItemEventEnum { Key = RunCmdItem.RunCmdEvent.Forwarding, Value = "Forwarding" }
            };
        }

        /// <summary>
        /// Only one match field, keyed "contact", is offered.
        /// </summary>
        private List<RunCmdMatchValueEnum> LoadRunCmdMatchValueEnum()
        {
            return new List<RunCmdMatchValueEnum>
            {
                new RunCmdMatchValueEnum { Key = "contact", Value = "Contact" }
            };
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // ItemsSource is the List built by LoadRunCmdItems, so the cast holds. The saved array
            // replaces the whole stored value.
            config.RunCmdItems.Value = SaveRunCmdItems((List<RunCmdItemDataGrid>)RunCmdItems.ItemsSource);

            this.DialogResult = true;

            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;

            this.Close();
        }
    }

    /// <summary>
    /// One grid row. MatchValue, MatchExp, CmdLine, CmdArg, CmdType and CmdEvent map in that order
    /// to the six stored fields. Order only sets the save order and is not stored itself.
    /// </summary>
    public class RunCmdItemDataGrid
    {
        public int Order { get; set; }
        public RunCmdItem.RunCmdEvent CmdEvent { get; set; }
        public string MatchValue { get; set; }
        public string MatchExp { get; set; }
        public RunCmdItem.RunCmdType CmdType { get; set; }
        public string CmdLine { get; set; }
        public string CmdArg { get; set; }
    }

    /// <summary>
    /// Combo-box item that pairs a RunCmdType with its display text.
    /// </summary>
    public class RunCmdItemTypeEnum
    {
        public RunCmdItem.RunCmdType Key { get; set; }
        public string Value { get; set; }
    }

    public class RunCmdItemEventEnum
    {
        public RunCmdItem.RunCmdEvent Key { get; set; }
        public string Value { get; set; }
    }

    public class RunCmdMatchValueEnum
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
