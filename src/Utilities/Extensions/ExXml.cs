/*
 * Builds one XML element holding a value as text.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Utilities.Extensions
{
    public static class ExXml
    {
        /// <summary>
        /// Makes the element &lt;name&gt;value&lt;/name&gt;.
        /// </summary>
        public static XmlElement SimpleVariableToXmlElement(this XmlDocument doc, string name, object value)
        {
            XmlElement element = doc.CreateElement(name);
            // The invariant culture keeps numbers the same on any locale; a null value gives empty
            // text.
            element.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            return element;
        }
    }
}
