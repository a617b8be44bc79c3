using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// A helper class that reads the radio type and register values from an
    /// MCT-compatible xml file and also allows saving a radio to an MCT xml file.
    /// </summary>
    public static class DX80MHRadioSerializer
    {
        #region Radio to XML methods
        /// <summary>
        /// Writes the specified radio to an XML file.
        /// </summary>
        /// <param name="theRadio">The radio to serialize.</param>
        /// <param name="filename">The path/filename of the file to create.</param>
        /// <returns>true on success, false on failure.</returns>
        public static bool RadioToXML(DX80MultiHopRadio theRadio, string filename)
        {
            // retval only becomes true after Save and Close both return inside the using block.
            // Any exception from the writer propagates to the caller instead of producing a false
            // return, so false is never actually returned.
            bool retval = false; // Assume failure.

            // Create the document root.
            XElement theDocRoot = new XElement(RootTag);

            // Set up the radio element.
            RadioToXElement(theRadio, theDocRoot);

            // Open/create the file for writing.
            XmlWriterSettings theSettings = new XmlWriterSettings();
            // The XML declaration is kept, and CloseOutput makes closing the writer also close the
            // underlying file stream.
            theSettings.OmitXmlDeclaration = false;
            theSettings.Indent = true;
            theSettings.CloseOutput = true;
            // WriteEndDocumentOnClose ends any open elements when the writer closes, so the file
            // is well formed even if the document was left incomplete.
            theSettings.WriteEndDocumentOnClose = true;

            // Create a writer.
            using (XmlWriter xwrite = XmlWriter.Create(filename, theSettings))
            {
                // Create the document.
                XDocument theDoc = new XDocument(theDocRoot);

                // Save to disk.
                theDoc.Save(xwrite);
                // Close inside the using block flushes the file before retval is set; the Dispose
                // that follows it is then harmless.
                xwrite.Close();
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Convenience method to write radio settings as an MCT-compatible xml element.
        /// </summary>
        /// <param name="theRadio">A complete Radio structure.</param>
        /// <param name="documentRoot">An XElement that acts as the Radio Collection Document Root.</param>
        private static void RadioToXElement(DX80MultiHopRadio theRadio, XElement documentRoot)
        {
            // Create the element container.
            XElement theElement = new XElement(ElementTag);

            // Acquire the radio type.
            XElement theRadioType = new XElement(RadioTypeElement);
            // The radio type is written as the element's text, and XMLToRadio reads it back as the
            // value to return.
            theRadioType.Value = theRadio.RadioType;
            theElement.Add(theRadioType);

            // Acquire the radio setup register values.
            XElement theReg = new XElement(ConfigElement);
            // Keys are register IDs and values are register contents. Both are 16-bit, so IDs run
            // from 0 to 65535.
            Dictionary<UInt16, UInt16> regData = theRadio.GetConfigurationData();
            // Make sure we sort them by the register value so that the xml is
            // written with the registers in the specified order.
            List<UInt16> sortedKeys = regData.Keys.ToList<UInt16>();
            // Sorting the keys in ascending order makes the output stable. For example, IDs {12,
            // 3, 7} are written as 3, 7, 12 no matter what order the dictionary holds them in.
            sortedKeys.Sort();

            // Iterate over the config registers.
            foreach (UInt16 theID in sortedKeys)
            {
                // Create the element container:  RegisterElement
                XElement theRegElement = new XElement(RegisterElement);

                // Add the register ID.
                theRegElement.Add(new XAttribute(RegisterIDAttribute, theID.ToString()));

                // The register value is the element's value, as hex.
                theRegElement.Value = regData[theID].ToString(RegValueFormatSpecifier);

                // Add the register element to the local root.
                theReg.Add(theRegElement);
            }

            // Add the configurable register collection to the local root.
            theElement.Add(theReg);

            // Add the collection to the document root.
            documentRoot.Add(theElement);
        }
        #endregion

        #region XML to Radio methods
        /// <summary>
        /// Takes the specified xml file and reads the radio type and register values from it.
        /// </summary>
        /// <param name="filename">The path/filename of the file to parse for the source settings.</param>
        /// <param name="regValues"> (Output) The register values collected in the specified file or empty set if none found.</param>
        /// <returns>The radio type on success, or an empty string in the case of failure.</returns>
        public static string XMLToRadio(string filename, ref Dictionary<UInt16, UInt16?> regValues)
        {
            // Assume failure.
            string retval = "";

            // Open the file and parse it.
            XmlReaderSettings theSettings = new XmlReaderSettings();
            // CheckCharacters rejects characters that are illegal in XML, and IgnoreWhitespace
            // drops the indentation that RadioToXML writes.
            theSettings.CheckCharacters = true;
            theSettings.IgnoreWhitespace = true;

            // Create a reader.
            using (XmlReader xread = XmlReader.Create(filename, theSettings))
            {
                // Load the document.
                XDocument theDoc = XDocument.Load(xread);

                // Pass the root element to the parser.
                retval = BeginParsingXML(theDoc.Root, ref regValues);

                // IMPORTANT!  Close the reader, otherwise code after calling the method
                // will fail.
                xread.Close();
            }
            // An empty string means the root, the radio element, the type, or a non-empty register
            // list was missing. A file that cannot be read or parsed throws instead.
            return retval;
        }

        /// <summary>
        /// Parses the top-level radio element of the specified XML data.
        /// </summary>
        /// <param name="rootElement">An XML element that represents the root of an XML tree.</param>
        /// <param name="regValues">The collection of configuration registers.</param>
        /// <returns>The radio type on success or an empty string on failure.</returns>
        private static string BeginParsingXML(XElement rootElement, ref Dictionary<ushort, UInt16?> regValues)
        {
            // Assume failure
            string retval = "";

            // Make sure the closest element has at least two children:
            // Radio type and register collection.
            if (rootElement.HasElements && (rootElement.Element(ElementTag) != null))
            {
                // Acquire the closest element.
                XElement dataElement = rootElement.Element(ElementTag);

                // Make sure the radio has each required element.
                if ((dataElement.HasElements) &&
                    (dataElement.Element(RadioTypeElement) != null) &&
                    (dataElement.Element(ConfigElement) != null) &&
                    (dataElement.Element(ConfigElement).HasElements))
                {
                    // Pass the radio type to the return variable.
                    retval = dataElement.Element(RadioTypeElement).Value.ToString();

                    // Clear the register key/value pairs.
                    regValues.Clear();

                    // Enumerate the registers in the configuration file.
                    XElement regElem = dataElement.Element(ConfigElement);

                    // Register/value processing variables
                    UInt16 ID = 0;
                    // Only the first radio element under the root is read. The dictionary is
                    // cleared only after that element is found, so a file with no usable radio
                    // leaves the caller's values unchanged.
                    UInt16 Value = 0;
                    foreach (XElement theRegElem in regElem.Elements())
                    {
                        // Check for existence of attributes.
                        if ((theRegElem.HasAttributes) &&
                           (theRegElem.Attribute(RegisterIDAttribute) != null) &&
                           (theRegElem.Value != null))
                        {
                            // Parse the ID and value.
                            if (UInt16.TryParse(theRegElem.Attribute(RegisterIDAttribute).Value.ToString(), out ID) &&
                                UInt16.TryParse(theRegElem.Value.ToString(), RegValueFormatStyle, CultureInfo.InvariantCulture, out Value))
                            {
                                // Add the value to the key/value pair.
                                regValues.Add(ID, Value);
                            }

                            // Clear ID and Value for next iteration.
                            ID = 0;
                            // A register whose ID is not a decimal UInt16, or whose value is not
                            // hex, is skipped silently. A repeated ID makes Dictionary.Add throw
                            // ArgumentException and aborts the whole load.
                            Value = 0;
                        }
                    }
                }
            }

            // Done.
            return retval;
        }
        #endregion

        #region Private attributes and properties.
        /// <summary>
        /// The cumulative set of XML tags that are downloadable must be the same
        /// case as MCT.exe uses in its known XML files.  Author's note:
        ///                   *** DO NOT CHANGE OR TRANSLATE ME! ***
        /// </summary>
        private static readonly String RootTag = "mct_config";
        /// <summary>
        /// These names must match the tags written above exactly. Renaming any of them makes
        /// previously saved files unreadable.
        /// </summary>
        private static readonly String ElementTag = "mct_radio";
        private static readonly String RadioTypeElement = "type";
        private static readonly String ConfigElement = "registers";
        private static readonly String RegisterElement = "reg";
        private static readonly String RegisterIDAttribute = "id";

        /// <summary>
        /// When converting register format specifiers to UInt16 string output, this
        /// refers to the number of specifiers to output (only the number is
        /// specified in the string, e.g., "4" in ¡°X4¡±).  (MCT only recognizes
        /// upper-case X to represent hex.)  (O=octal, P=pointer, D=int, X=hex,
        /// F=floating-poind (exponential), E=real-time).  UInt16 numbers are
        /// four significant digits.
        /// </summary>
        private static readonly String RegValueFormatSpecifier = "X4";

        /// <summary>
        /// When converting string output to register format specifiers to UInt16s
        /// for the actual register value, this value fits UInt16s containing
        /// four significant digits hexidecimal digits.
        /// </summary>
        static readonly NumberStyles RegValueFormatStyle = NumberStyles.HexNumber;
        #endregion
    }
}
