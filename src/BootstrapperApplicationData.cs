using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Xml;

namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Provides common functionality for taking the xml contained in the 
    /// BootstrapperApplicationData payload and making it available in a 
    /// structured manner.
    /// </summary>
    public class BootstrapperApplicationData
    {
        /// <summary>
        /// Document passed in by the caller; queries read it directly on every call with no
        /// caching.
        /// </summary>
        private readonly XmlDocument _Document;
        private readonly XmlNamespaceManager _Manager;

        public BootstrapperApplicationData(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            _Document = document;
            _Manager = new XmlNamespaceManager(_Document.NameTable);
            // Bundle data elements live in this namespace, so every XPath must use the bad prefix
            // or SelectSingleNode finds nothing.
            _Manager.AddNamespace("bad", "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");
        }

        /// <summary>
        /// Gets a property of the bundle as defined in the original WIX source document
        /// </summary>
        /// <param name="property">Name of the property to get.</param>
        /// <returns>The value of the property.</returns>
        private string GetBundleProperty(string property)
        {
            // Throws NullReferenceException if the properties element or the attribute is missing;
            // callers without a try block, such as GetBundleDisplayName, pass that on.
            XmlNode node = _Document.DocumentElement.SelectSingleNode("bad:WixBundleProperties", _Manager);
            return node.Attributes[property].Value;

        }

        public string GetBundleDisplayName()
        {
            return GetBundleProperty("DisplayName");
            
        }
        public string GetBundleId()
        {
            return GetBundleProperty("Id");
        }

        // Gets a property of the given package as defined in the original WIX source document.
        //
        // package - Id of the package to get the information about.
        // property - Name of the property to get.
        // For example: GetPackageProperty("xyzzy", "DisplayName")
        // returns the display name of the package with the ID xyzzy.
        private string GetPackageProperty(string package, string property)
        {
            // The package id is spliced into the XPath inside single quotes, so an id containing a
            // quote makes an invalid query that throws.
            XmlNode node = _Document.DocumentElement.SelectSingleNode("bad:WixPackageProperties[@Package='" + package + "']", _Manager);
            return node.Attributes[property].Value;

        }

        public string GetPackageDisplayName(string package)
        {
            try
            {
                // Any lookup failure falls back to the raw package id so the UI still has some
                // text to show.
                return GetPackageProperty(package, "DisplayName");
            }
            catch (Exception)
            {
                return package;
            }
        }

        /// <summary>
        /// Gets the installed size of a package.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>Installed size, or 0 if it is unknown.</returns>
        public long GetPackageInstalledSize(string package)
        {
            try
            {
                // A missing attribute or a non-numeric or out-of-range value all end as 0, so 0
                // cannot tell unknown apart from truly empty.
                return long.Parse(GetPackageProperty(package, "InstalledSize"));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the version of a component.
        /// </summary>
        /// <param name="package">Component name.</param>
        /// <returns>Version.</returns>
        public string GetPackageVersion(string package)
        {
            try
            {
                return GetPackageProperty(package, "Version");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the product code of an MSI package.
        /// </summary>
        /// <param name="package">The package whose product code is requested.</param>
        /// <returns>Product code, or an empty string for non-MSI packages.</returns>
        public string GetProductCode(string package)
        {
            // Unlike the other package getters this one is not wrapped, so an unknown package id
            // throws instead of returning the empty string.
            if (!GetPackageProperty(package, "PackageType").Equals("Msi"))
            {
                return "";
            }
            return GetPackageProperty(package, "ProductCode");
        }

        // Gets a property of the given payload as defined in the original Bundle.wxs source file.
        //
        // payload - Id of the payload to get the information about.
        // property - Name of the property to get.
        //
        // For example: _data.GetPayloadProperty("xyzzy", "SourcePath")
        // returns the original source path of the payload with Id xyzzy.
        //
        private string GetPayloadProperty(string payload, string property)
        {
            // Same quoting rule as for packages applies to the payload id.
            XmlNode node = _Document.DocumentElement.SelectSingleNode("bad:WixPayloadProperties[@Payload='" + payload + "']", _Manager);
            return node.Attributes[property].Value;

        }

        public string GetPayloadLocalPath(string payload)
        {
            return GetPayloadProperty(payload, "Name");
        }
    }
}
