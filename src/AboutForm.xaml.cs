using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml;
using System.Windows.Data;

namespace RalbeTo
{
    public partial class AboutForm : Window
    {
        /// <summary>
        /// These name the public properties read by reflection from the assembly attributes, so
        /// they must match the property names of the attribute classes.
        /// </summary>
        private const string propertyNameTitle = "Title";
        private const string propertyNameDescription = "Description";
        private const string propertyNameProduct = "Product";
        private const string propertyNameCopyright = "Copyright";
        private const string propertyNameCompany = "Company";
        private const string xPathRoot = "ApplicationInfo/";
        private const string xPathTitle = xPathRoot + "Title";
        private const string xPathVersion = xPathRoot + "Version";
        private const string xPathDescription = xPathRoot + "Description";
        private const string xPathProduct = xPathRoot + "Product";
        private const string xPathCopyright = xPathRoot + "Copyright";
        private const string xPathCompany = xPathRoot + "Company";
        private const string xPathLink = xPathRoot + "Link";
        private const string xPathLinkUri = xPathLink + "/@Uri";

        private XmlDocument xmlDoc;

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutForm"/> class.
        /// Default constructor to keep designer happy
        /// </summary>
        protected AboutForm()
        {
            this.InitializeComponent();
        }

        public AboutForm(Window parent)
            : this()
        {
            // Owner must be set for WindowStartupLocation CenterOwner to place the window over its
            // parent.
            Owner = parent;
        }

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Only non-empty URIs are opened, using the system's default handler. Handled stops
            // the hyperlink's own navigation.
            if (e.Uri != null && !String.IsNullOrEmpty(e.Uri.OriginalString))
            {
                string target = e.Uri.AbsoluteUri;

                Process.Start(new ProcessStartInfo(target));

                e.Handled = true;
            }
        }

        #region Assembly property accessors

        /// <summary>
        /// Gets the assembly product title.
        /// </summary>
        /// <value>The assembly product title.</value>
        public string ProductTitle
        {
            get
            {
                string result = CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);
                // The title falls back from the attribute, to the resource, to the executable file
                // name.
                if (String.IsNullOrEmpty(result))
                {
                    // If all else fails, just use the executable name.
                    result = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the assembly product version.
        /// </summary>
        /// <value>The assembly product version.</value>
        public string Version
        {
            get
            {
                string result = string.Empty;

                // The assembly version is used when present; otherwise the Version text comes from
                // the resource.
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                if (version != null)
                {
                    result = version.ToString();
                }
                else
                {
                    result = this.GetLogicalResourceString(xPathVersion);
                }

                result = result + " " + (IntPtr.Size * 8) + " Bit";

                return result;
            }
        }

        /// <summary>
        /// Gets the assembly description.
        /// </summary>
        /// <value>The assembly description.</value>
        public string Description
        {
            get
            {
                string license = string.Empty;
                // A new Configuration is read on every get. Licence lines come first, then a blank
                // line, then the assembly description.
                Configuration config = new Configuration();

                if (config.IsLicensed())
                {
                    license += "License key " + config.LicenseKey.Value + " is valid for following SIP domains:";

                    foreach (string sipDomain in config.SIPDomains.Value)
                    {
                        license += System.Environment.NewLine + "- " + sipDomain;
                    }
                }
                else
                {
                    license += "--- UNLICENSED ---";
                }

                license += System.Environment.NewLine + System.Environment.NewLine;
                license += CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
                return license;
            }
        }

        /// <summary>
        /// Gets the assembly product.
        /// </summary>
        /// <value>The assembly product.</value>
        public string Product
        {
            get
            {
                return CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
            }
        }

        /// <summary>
        /// Gets the assembly copyright.
        /// </summary>
        /// <value>The assembly copyright.</value>
        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }

        /// <summary>
        /// Gets the assembly company.
        /// </summary>
        /// <value>The assembly company.</value>
        public string Company
        {
            get
            {
                return CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }

        /// <summary>
        /// Gets the link text.
        /// </summary>
        /// <value>The link text.</value>
        public string LinkText
        {
            get
            {
                return this.GetLogicalResourceString(xPathLink);
            }
        }

        /// <summary>
        /// Gets the link target Uri.
        /// </summary>
        /// <value>The link target Uri.</value>
        public string LinkUri
        {
            get
            {
                return this.GetLogicalResourceString(xPathLinkUri);
            }
        }

        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            // Try with the attribute first
            string result = string.Empty;

            // Only the first attribute of type T is used, and inherited attributes are not
            // searched.
            Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                T attrib = (T)attributes[0];
                PropertyInfo property = attrib.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                {
                    result = property.GetValue(attributes[0], null) as string;
                }
            }

            // Not found? Try the resource...
            if (result == string.Empty)
            {
                // The fallback runs only when result is exactly string.Empty. A null read from the
                // attribute is returned as null.
                result = this.GetLogicalResourceString(xpathQuery);
            }

            return result;
        }
        #endregion

        #region Resource accessors and structure
        /// <summary>
        /// Gets an <see cref="XmlDocument"/> representation of the "AboutResource" resource in the form.
        /// </summary>
        /// <value>An <see cref="XmlDocument"/> representation of the "AboutResource" resource in the form.</value>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                // The document is cached once found. While the aboutProvider resource or its
                // document is missing, the lookup is retried on each call.
                if (xmlDoc == null)
                {
                    // Get the AboutResource resource from the form itself
                    XmlDataProvider p = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (p != null)
                    {
                        xmlDoc = p.Document;
                    }
                }

                return xmlDoc;
            }
        }

        /// <summary>
        /// Gets the logical string resource matching the passed-in xPath query.
        /// </summary>
        /// <param name="xpathQuery">The xPath query to perform against the AboutResource resource.</param>
        /// <returns>The queried logical string resource, if found; an empty string otherwise.</returns>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            string result = string.Empty;

            XmlDocument doc = this.ResourceXmlDocument;
            if (doc != null)
            {
                XmlNode node = doc.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    // Attribute nodes give their value and element nodes their inner text, so Link
                    // returns the link text and Link/@Uri returns its target.
                    if (node is XmlAttribute)
                    {
                        result = node.Value;
                    }
                    else
                    {
                        result = node.InnerText;
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
