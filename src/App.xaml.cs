/*
 * Picks the UI language at run time and lets only the first running copy of the app open a window.
 * SelectCulture looks among the application's merged resource dictionaries for the string
 * dictionary whose source path names the culture, then its parent culture, then English. It moves
 * that dictionary to the end of the list and sets the thread's culture. On startup the first copy
 * listens for arguments from later copies and shows the main window. A later copy forwards its
 * first argument to the first copy and exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Globalization;

namespace RalbeTo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Every running copy passes this same constant to SingleInstance.
        /// </summary>
        private static string strAppID = "{F458E6F9-DC3A-4F6B-9362-08CED6EEF3A2}";
        public static readonly SingleInstance SingleInstance = new SingleInstance(strAppID);

        public static void SelectCulture(string cultureName)
        {
            // An unknown culture name throws in the CultureInfo constructor, before the overload's
            // try block, so this error reaches the caller.
            SelectCulture(new CultureInfo(cultureName));
        }


        public static void SelectCulture(CultureInfo cultureInfo)
        {
            try {
                var dictionaries = new List<ResourceDictionary>();
                foreach (var dictionary in Current.Resources.MergedDictionaries) {
                    dictionaries.Add(dictionary);
                }

                // For "de-CH" this is "Resources\StringResources.de-CH.xaml". It must equal the
                // dictionary's Source exactly as written, so case and backslashes must agree.
                var requestedCulture = string.Format("Resources\\StringResources.{0}.xaml", cultureInfo.Name);
                // A merged dictionary without a Source throws here. The catch then writes to the
                // console and the thread culture stays unchanged.
                var resourceDictionary = dictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);

                if (resourceDictionary == null) {
                    // try with the parent culture. for example, for "de-CH", this would result in "de".
                    requestedCulture = string.Format("Resources\\StringResources.{0}.xaml", cultureInfo.Parent.Name);
                    resourceDictionary = dictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
                    if (resourceDictionary == null) {
                        // as last fallback use english
                        requestedCulture = "Resources\\StringResources.en.xaml";
                        resourceDictionary = dictionaries.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
                    }
                }

                // If none of the three dictionaries is merged, the list stays as it is, but the
                // thread culture below is still switched.
                if (resourceDictionary != null) {
                    // Removing and re-adding moves the dictionary to the end. WPF searches later
                    // merged dictionaries first, so its strings override equal keys in the others.
                    Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                    Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }

                // CreateSpecificCulture turns a neutral name such as "de" into a specific culture,
                // which number and date formatting needs. The UI culture takes the name as given.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cultureInfo.Name);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureInfo.Name);
            }
            catch (Exception ex) {
                Console.WriteLine("Exception: " + ex.ToString());
            }
        }


        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try {
                if (SingleInstance.IsFirstInstance)
                {
                    SingleInstance.ListenForArgumentsFromSuccessiveInstances();
                    var mainWindow = new MainWindow();
                    mainWindow.Show();
                    // Returning without shutting down keeps this first copy running with its
                    // window.
                    return;
                }
                if (e.Args.Length > 0)
                {
                    SingleInstance.PassArgumentsToFirstInstance(e.Args[0]);
                }
                // Every later copy exits with code 1, whether or not it had arguments.
                Current.Shutdown(1);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.ToString());
            }

        }
    }
}
