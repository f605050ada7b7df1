/*
 * Shows a dialog listing call history entries, newest first, as flat display rows built from a
 * list handed in by the caller. The row-building step translates each busy behavior through window
 * resources and flattens address details into the grid's bound class. Buttons close the dialog,
 * clear the history, start a conversation with the selected caller through the owning MainWindow,
 * or export the selected caller's address as a vCard into the temp folder. Most handlers catch and
 * log exceptions instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalbeTo.Properties;
using System.Linq;

namespace RalbeTo
{
    public partial class CallHistoryForm : Window
    {
        /// <summary>
        /// Starts empty so the parameterless constructor still leaves a usable list.
        /// </summary>
        private List<CallHistoryItem> Items = new List<CallHistoryItem>();

        public CallHistoryForm()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.Log("CallHistoryForm: "+ ex.ToString());
            }
        }

        public CallHistoryForm(List<CallHistoryItem> items)
        {
            try
            {
                InitializeComponent();
                
                // The field refers to the passed list itself, not a copy, so cmdClear_Click
                // empties the caller's list as well.
                Items = items;

                // The grid is bound to freshly built display rows, not to the history items
                // themselves.
                dgCallHistory.ItemsSource = LoadCallHistorySource();
            }
            catch (Exception ex)
            {
                Logger.Log("CallHitsoryForm: "+ex.ToString());
            }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Logger.Log("CallHitsoryForm: "+ex.ToString());
            }
        }

        private List<CallHistorySource> LoadCallHistorySource()
        {
            List<CallHistorySource> objResult = new List<CallHistorySource>();
            try
            {
                string strBusyBehavior = string.Empty;
                // Descending timestamp order puts the latest call in the first row.
                foreach (CallHistoryItem objCallHistoryItem in Items.OrderByDescending(o => o.Timestamp).ToList<CallHistoryItem>())
                {
                    strBusyBehavior = string.Empty;

                    try
                    {
                        // The key is "busyBehavior" followed by the value's ToString text;
                        // FindResource throws when no such key exists, so the catch falls back to
                        // the raw value text.
                        strBusyBehavior = FindResource("busyBehavior" + objCallHistoryItem.BusyBehavior).ToString();
                    }
                    catch
                    {
                        strBusyBehavior = objCallHistoryItem.BusyBehavior.ToString();
                    }

                    objResult.Add(new CallHistorySource()
                    {
                        Timestamp = objCallHistoryItem.Timestamp.ToString("G"),
                        CallerID = objCallHistoryItem.CallerID,
                        BusyBehavior = strBusyBehavior,
                        AddressFound = objCallHistoryItem.CallerAddress != null ? objCallHistoryItem.CallerAddress.IsFound : false,
                        CallerAddress = objCallHistoryItem.CallerAddress,
                        DelegatedCall = objCallHistoryItem.DelegatedCall,
                        ForwardedCall = objCallHistoryItem.ForwardedCall,
                        ReferredBy = objCallHistoryItem.ReferredBy
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Log("CallHistoryForm: " + ex.ToString());
            }

            return objResult;
        }

        private void cmdClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid holds its own row list, so clearing Items alone would leave the old
                // rows visible; detaching the source empties the grid.
                dgCallHistory.ItemsSource = null;
                Items.Clear();
            }
            catch (Exception ex)
            {
                Logger.Log("CallHistoryForm: "+ex.ToString());
            }
        }

        private void cmdCallBack_Click(object sender, RoutedEventArgs e)
        {
            CallHistorySource objItem = dgCallHistory.SelectedItem as CallHistorySource;

            // Nothing happens without a selection or an owner; the cast requires the owner to be a
            // MainWindow.
            if (objItem != null && this.Owner != null)
            {
                ((MainWindow)this.Owner).CreateConversation(objItem.CallerID);
            }
        }

        private void cmdExportAddress_Click(object sender, RoutedEventArgs e)
        {
            try 
	        {	        
		        CallHistorySource objItem = dgCallHistory.SelectedItem as CallHistorySource;
                
                // GetRandomFileName returns a name with its own extension, which is dropped so the
                // file ends only in .vcf.
                string strFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + ".vcf");

                // With no row selected objItem is null, and the resulting exception is only
                // logged.
                objItem.CallerAddress.ExportVCard(strFilePath);                
	        }
	        catch (Exception ex)
	        {
		        Logger.Log("CallHistoryForm: ExportAddress: "+ex.ToString());
	        }
        }
    }

    /// <summary>
    /// Flat row bound to the history grid; Timestamp and BusyBehavior arrive as already formatted
    /// strings.
    /// </summary>
    public class CallHistorySource
    {
        public string Timestamp { get; set; }
        public string CallerID { get; set; }
        public string BusyBehavior { get; set; }
        public bool AddressFound { get; set; }
        public Address CallerAddress { get; set; }
        public bool DelegatedCall { get; set; }
        public bool ForwardedCall { get; set; }
        public string ReferredBy { get; set; }
    }
}
