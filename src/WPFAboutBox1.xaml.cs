using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Data;
using System.Xml;

namespace SkypeHistoryExporter
{
    /// <summary>
    /// About box window.
    /// </summary>
    public partial class WPFAboutBox1 : System.Windows.Window
    {
        /// <summary>
        /// Filled lazily by ResourceXmlDocument on first successful lookup.
        /// </summary>
        XmlDocument xmlDoc = null;
        const string propertyNameTitle = "Title";
        const string propertyNameDescription = "Description";
        const string propertyNameProduct = "Product";
        const string propertyNameCopyright = "Copyright";
        const string propertyNameCompany = "Company";

        const string xPathRoot = "ApplicationInfo/";
        const string xPathTitle = "ApplicationInfo/Title";
        const string xPathVersion = "ApplicationInfo/Version";
        const string xPathDescription = "ApplicationInfo/Description";
        const string xPathProduct = "ApplicationInfo/Product";
        const string xPathCopyright = "ApplicationInfo/Copyright";
        const string xPathCompany = "ApplicationInfo/Company";
        const string xPathLink = "ApplicationInfo/Link";
        const string xPathLinkUri = "ApplicationInfo/Link/@Uri";

        #region Construction

        public WPFAboutBox1()
        {
            InitializeComponent();
        }

        public WPFAboutBox1(Window parent)
            : this()
        {
            // Owning the box keeps it above the parent window and minimizes it along with the
            // parent.
            this.Owner = parent;
        }

        #endregion hyperlink_RequestNavigate

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // An empty or missing link opens nothing and leaves the event unhandled.
            if (e.Uri != null && !String.IsNullOrEmpty(e.Uri.OriginalString))
            {
                // UseShellExecute must be true so the system opens the URI with its registered
                // handler, usually the default browser, instead of treating it as an executable
                // path.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                // Marking the event handled keeps the window from navigating to the link itself.
                e.Handled = true;
            }
        }

        #region Public Properties

        public string ProductTitle
        {
            get
            {
                // Try to find a Title attribute applied at the assembly level.
                String strTitle = CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);

                // If an assigned title is not found, default to the file name.
                if (String.IsNullOrEmpty(strTitle))
                    strTitle = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);

                // Return whatever we ended up with.
                return strTitle;
            }
        }

        public string Version
        {
            get
            {
                string strVersion = String.Empty;

                // Attempt to determine the current assembly version.
                Version v = Assembly.GetExecutingAssembly().GetName().Version;

                // The assembly version is preferred. The resource Version node is read only when
                // none is available.
                if (v != null)
                    strVersion = v.ToString();
                else // Otherwise, default to checking the resource file.
                    strVersion = GetLogicalResourceString(xPathVersion);

                return strVersion;
            }
        }

        public string Description
        {
            get
            {
                return CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
            }
        }

        public string Product
        {
            get
            {
                return CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
            }
        }

        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }

        public string Company
        {
            get
            {
                return CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }

        public string LinkText
        {
            get
            {
                return GetLogicalResourceString(xPathLink);
            }
        }

        public string LinkUri
        {
            get
            {
                return GetLogicalResourceString(xPathLinkUri);
            }
        }

        #endregion

        #region Helper Functions

        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            string strRet = String.Empty;

            // Try to find the property's attribute in the likely assembly.
            object[] obj = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);

            // If we found anything, try to dig out the property value from it.
            if (obj.Length > 0)
            {
                // Only the first attribute of type T is read. Inherited attributes are excluded by
                // the false flag above.
                T typedAttribute = (T)obj[0];
                // The property is found by name on the attribute's runtime type, so propertyName
                // must match its public property exactly, e.g. "Title" on AssemblyTitleAttribute.
                // If there is no match, pi is null and the value comes from the resource.
                PropertyInfo pi = typedAttribute.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (pi != null)
                    strRet = pi.GetValue(obj[0], null) as string;
            }

            // Finally, if nothing could be found, default to checking the resource.
            if (strRet == String.Empty)
                strRet = GetLogicalResourceString(xpathQuery);

            return strRet;
        }

        /// <summary>
        /// Value with which resources can be read.
        /// 
        /// When bound to an instance of XmlDocument or XmlDataProvider,
        /// this selects the XmlDocument containing application metadata.
        /// 
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                if (xmlDoc == null)
                {
                    // The key "aboutProvider" must resolve from this window or the application
                    // resources. If it is not found, every resource lookup below returns an empty
                    // string. Only a non-null document is cached, so a null result is looked up
                    // again on the next access.
                    XmlDataProvider xdp = TryFindResource("aboutProvider") as XmlDataProvider;
                    if (xdp != null)
                        xmlDoc = xdp.Document;
                }

                return xmlDoc;
            }
        }
        /// <summary>
        /// Returns a resource string from the WPFAboutBox1 XmlDataProvider or the root Application
        /// resources, depending on location of parameter.
        /// </summary>
        /// <param name="xpathQuery">
        /// The query to be run on the XmlDataProvider contained in WPFAboutBox1, or on
        /// the Application root resources.
        /// </param>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            // An empty string is returned when the document, the node, or its text is missing.
            string strRet = String.Empty;

            XmlDocument dataDoc = ResourceXmlDocument;
            if (dataDoc != null)
            {
                XmlNode node = dataDoc.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    // Attribute nodes such as Link/@Uri give their value directly. For elements,
                    // InnerText joins the text of all descendants.
                    if (node is XmlAttribute)
                        strRet = node.Value;
                    else
                        strRet = node.InnerText;
                }
            }
            return strRet;
        }

        #endregion

        #region Event Handling

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
