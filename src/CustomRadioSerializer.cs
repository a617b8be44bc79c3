using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// An XML serializer class.  Static class.  Uses System.Xml.Linq objects.
    /// </summary>
    public static class CustomRadioSerializer
    {
        #region Radio/Collection methods.
        /// <summary>
        /// Writes the given collection of radios to the specified xml file.
        /// </summary>
        /// <param name="RadioCollection">Any collection of UserDefinedRadio objects.</param>
        /// <param name="FileName">Full path to the file.</param>
        /// <returns>true on success, false on failure.</returns>
        public static bool CollectionToXML(IEnumerable<UserDefinedRadio> RadioCollection, String FileName)
        {
            // As in RadioToXML, retval is only set after WriteTo succeeds. Writer exceptions
            // propagate to the caller rather than producing false.
            bool retval = false; // Assume failure.

            // Create the document root.
            XElement docRoot = new XElement(RootElement);

            // Iterate and send to function that transforms radios to XElements
            RadiosToXElements(RadioCollection, docRoot);

            // Open/create the file for writing.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.Indent = true;

            // Create a writer.
            using (XmlWriter xwrite = XmlWriter.Create(FileName, settings))
            {
                // Create the document.
                XDocument xdoc = new XDocument(docRoot);

                // Save to disk.
                xdoc.WriteTo(xwrite);
                // WriteTo is not followed by Close here; disposing the writer at the end of the
                // using block is what flushes the file and closes it.
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Given an IEnumerable of UserDefinedRadio, iterates through and appends
        /// all of the radios to the given root.
        /// </summary>
        /// <param name="RadioCollection">Any collection of UserDefinedRadio objects.</param>
        /// <param name="documentRoot">An XElement that acts as the Radio Collection Document Root.</param>
        private static void RadiosToXElements(IEnumerable<UserDefinedRadio> RadioCollection, XElement documentRoot)
        {
            // Radio Loop
            foreach (UserDefinedRadio radio in RadioCollection)
            {
                // Valid pn's?
                if (radio.PartNumbers.Count > 0)
                {
                    //======================
                    // Create the radio.
                    //======================
                    XElement emt_radio = new XElement(RadioElement);
                    // The attributes written here and the elements below must match what
                    // BeginParsingXML requires, or the radio is dropped when the file is loaded
                    // again.
                    emt_radio.Add(new XAttribute(NameAttribute, radio.RadioType));         // srt
                    // The "g" format writes the enum member name, which Enum.TryParse reads back
                    // on load.
                    emt_radio.Add(new XAttribute(SwitchPowerAttribute, radio.EnumSwitchPower.ToString("g"))); // enumeration
                    emt_radio.Add(new XAttribute(FlashPatternsAttribute, radio.NumberOfFlashPatterns)); // int 0 or 1

                    // Radios with no part numbers are never written, which matches the loader,
                    // since it rejects a radio whose pn element has no children.
                    XElement PNRootElement = new XElement(PNTElement);
                    // PN Numbers
                    foreach (int pn in radio.PartNumbers)
                    {
                        // PN list
                        PNRootElement.Add(new XElement(NumberElement, pn.ToString()));
                    }
                    // Add the list to the root.
                    emt_radio.Add(PNRootElement);

                    //======================
                    // Set IO Configuration
                    //======================
                    InputsToXElements(radio.Inputs, emt_radio);
                    // Inputs are written before outputs. The loader finds each block by element
                    // name, so the order does not matter for reading.
                    OutputsToXElements(radio.Outputs, emt_radio);

                    // Add the radio to the collection
                    documentRoot.Add(emt_radio);
                }
            }
        }

        /// <summary>
        /// Converts the specified UserDefinedRadio.NumberedOutput List to a
        /// compatible XML element string.
        /// </summary>
        /// <param name="list">The outputs to convert.</param>
        /// <param name="root">The radio element that receives the outputs.</param>
        private static void OutputsToXElements(List<UserDefinedRadio.NumberedOutput> list, XElement root)
        {
            XElement outputRootElement = new XElement(OutputRootElement); // enclosure tags
            foreach(UserDefinedRadio.NumberedOutput output in list)
            {
                XElement emt_output = new XElement(OutputElement);
                emt_output.Add(new XAttribute(OutputNumberAttribute, output.IONumber.ToString()));
                emt_output.Add(new XAttribute(OutputTypeAttribute, output.OutputType.ToString("g")));
                outputRootElement.Add(emt_output);
            }
            root.Add(outputRootElement);
        }

        /// <summary>
        /// Converts the specified UserDefinedRadio.NumberedInput List to a
        /// compatible XML element string.
        /// </summary>
        /// <param name="list">The inputs to convert.</param>
        /// <param name="root">The radio element that receives the inputs.</param>
        private static void InputsToXElements(List<UserDefinedRadio.NumberedInput> list, XElement root)
        {
            XElement inputRootElement = new XElement(InputRootElement); // enclosure tags
            foreach (UserDefinedRadio.NumberedInput input in list)
            {
                XElement emt_input = new XElement(InputElement);
                emt_input.Add(new XAttribute(InputNumberAttribute, input.IONumber.ToString()));
                emt_input.Add(new XAttribute(InputTypeAttribute, input.InType.ToString("g")));
                emt_input.Add(new XAttribute(InputTempAttribute, input.Temperature.ToString("g")));
                inputRootElement.Add(emt_input);
            }
            root.Add(inputRootElement);
        }
        #endregion

        #region XML to radio methods
        /// <summary>
        /// Given a xml file, open the file and iterate the radios contained within,
        /// returning a List of assorted radios.
        /// </summary>
        /// <param name="FileName">Full path to the file.</param>
        /// <returns>List of radios or an empty list if no radios.</returns>
        public static List<UserDefinedRadio> XMLToCollection(String FileName)
        {
            // Will return this.
            List<UserDefinedRadio> retval = new List<UserDefinedRadio>();

            // Open the file and parse it.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = true;
            settings.IgnoreWhitespace = true;

            // Create a reader.
            using (XmlReader xread = XmlReader.Create(FileName, settings))
            {
                // Load the document.
                XDocument xdoc = XDocument.Load(xread);

                // Pass the root element to the parser.
                BeginParsingXML(xdoc.Root, retval);
            }
            return retval;
        }
        
        /// <summary>
        /// Initial function which serves to construct a list of radios contained
        /// in an MCT-compatible radio user type file.  Works with multiple radio
        /// tags.  Returns an empty List if problems encountered.
        /// </summary>
        /// <param name="xElement">The root element of the document.</param>
        /// <param name="retval">The list that receives the parsed radios.</param>
        private static void BeginParsingXML(XElement xElement, List<UserDefinedRadio> retval)
        {
            // Root must contain at least one child element.
            if (xElement.Name == RootElement && xElement.HasElements)
            {
                // Enumerate the radios in this root.
                foreach (XElement curElement in xElement.Elements(RadioElement))
                {
                    // A radio missing any required attribute or element is skipped while the rest
                    // are kept. The number of flash patterns and each input's temp are optional,
                    // for files made before those settings existed.
                    if ((curElement.Attribute(NameAttribute) != null) &&
                        (curElement.Attribute(SwitchPowerAttribute) != null) &&
                        (curElement.Element(PNTElement) != null) &&
                        (curElement.Element(PNTElement).HasElements) &&
                        (curElement.Element(InputRootElement) != null) &&
                        (curElement.Element(OutputRootElement) != null))
                    {
                    // Handle each radio element.
                        // Create the radio, passing in the name.
                        UserDefinedRadio theRadio = new UserDefinedRadio(curElement.Attribute(NameAttribute).Value.ToString());

                        // Now add each PN.
                        int tInt = -1;
                        // Only part numbers from 1 to 999999 are kept. For example, "0", "1000000"
                        // or "abc" are dropped, and a radio left with no valid part numbers is
                        // rejected below.
                        foreach (XElement PNChild in curElement.Element(PNTElement).Elements(NumberElement))
                        {
                            if (Int32.TryParse(PNChild.Value.ToString(), out tInt) &&
                                tInt >= 1 && tInt <= 999999)
                            {
                                theRadio.PartNumbers.Add(tInt);
                            }
                        }

                        // Now switch power, since even digital radios can have
                        // a configurable switch power setting.
                        SwitchPowerEnable swPowerType = SwitchPowerEnable.None;
                        // An unparsable switch power value leaves whatever default the constructor
                        // set, without rejecting the radio.
                        if (Enum.TryParse<SwitchPowerEnable>(curElement.Attribute(SwitchPowerAttribute).Value.ToString(), out swPowerType))
                        {
                            theRadio.EnumSwitchPower = swPowerType;
                        }

                        // See if there are flash patterns. This element may not be there if the user type file
                        // was created prior to the addition of flash patterns to the user type.
                       int flashTempInt = 0;
                        // A missing or non-numeric attribute sets the value to 0. A numeric value
                        // is taken as is, with no range check.
                        if (curElement.Attribute(FlashPatternsAttribute) != null &&
                            curElement.Attribute(FlashPatternsAttribute).Value != null &&
                            Int32.TryParse(curElement.Attribute(FlashPatternsAttribute).Value.ToString(), out flashTempInt))
                        {
                            theRadio.NumberOfFlashPatterns = flashTempInt;
                        }
                        else
                        {
                            theRadio.NumberOfFlashPatterns = 0;
                        }

                        // Finally inputs and outputs, which will also drop the
                        // entire radio if the operation fails.
                        if (theRadio.PartNumbers.Count >= 1 &&
                            ProcessInputs(curElement.Elements(InputRootElement), theRadio) &&
                            ProcessOutputs(curElement.Elements(OutputRootElement), theRadio))
                        {
                            // Add the completed radio to the list to be returned.
                            retval.Add(theRadio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Given a collection, iterates over the given elements and attempts
        /// to process each one as an io point.  Those that fail are dropped.
        /// </summary>
        /// <param name="enumerable">XML-style enumerable object.</param>
        /// <param name="theRadio">The radio to be processed.</param>
        /// <returns>bool</returns>
        private static bool ProcessOutputs(IEnumerable<XElement> enumerable, UserDefinedRadio theRadio)
        {
            // Enumerate the Output objects.
            foreach (XElement curElement in enumerable.Elements(OutputElement))
            {
                // Must have attributes
                if (curElement.HasAttributes &&
                    curElement.Attribute(OutputNumberAttribute) != null &&
                    curElement.Attribute(OutputTypeAttribute) != null)
                {
                    // Each output element only updates the radio's existing output with the same
                    // IONumber. Numbers outside 1 to 16, or with no matching output, are ignored,
                    // and new outputs are never added.
                    int tInt = 0;
                    var tOutput = MHOutput.OutputType.None;
                    if (Int32.TryParse(curElement.Attribute(OutputNumberAttribute).Value.ToString(), out tInt) &&
                        Enum.TryParse<MHOutput.OutputType>(curElement.Attribute(OutputTypeAttribute).Value.ToString(), out tOutput))
                    {
                        // Is it in range?
                        if (tInt >= LowestIOPoint && tInt <= HighestIOPoint)
                        {
                            // Change it's Output Type to what was in the xml file.
                            var retvals = from UserDefinedRadio.NumberedOutput retval in theRadio.Outputs where retval.IONumber == tInt select retval;
                            // The query is run a second time by First. Only the first output with
                            // a matching IONumber is changed.
                            if (retvals.ToArray<UserDefinedRadio.NumberedOutput>().Count() >= 1)
                            {
                                retvals.First<UserDefinedRadio.NumberedOutput>().OutputType = tOutput;
                            }
                        }
                    }
                }
            }
            // Acceptance depends only on the radio already holding 16 outputs. Invalid or missing
            // entries in the file do not fail it; they keep their defaults.
            return theRadio.Outputs.Count == HighestIOPoint;
        }

        /// <summary>
        /// Given a collection, iterates over the given elements and attempts
        /// to process each one as an io point.  Those that fail are dropped.
        /// </summary>
        /// <param name="enumerable">XML-style enumerable object.</param>
        /// <param name="theRadio">The radio to be processed.</param>
        /// <returns>bool</returns>
        private static bool ProcessInputs(IEnumerable<XElement> enumerable, UserDefinedRadio theRadio)
        {
            // Enumerate the Input objects.
            foreach (XElement curElement in enumerable.Elements(InputElement))
            {
                // Must have attributes
                if (curElement.HasAttributes &&
                    curElement.Attribute(InputNumberAttribute) != null &&
                    curElement.Attribute(InputTypeAttribute) != null) // Note: temp is not optional, but might not be there for pre-5.13 versions.
                {
                    // Same rules as for outputs: this only updates an existing input with a
                    // matching number from 1 to 16, and invalid entries are skipped.
                    int tInt = 0;
                    var tInput = MHInput.InputType.None;
                    if (Int32.TryParse(curElement.Attribute(InputNumberAttribute).Value.ToString(), out tInt) &&
                        Enum.TryParse<MHInput.InputType>(curElement.Attribute(InputTypeAttribute).Value.ToString(), out tInput))
                    {
                        // Is it in range?
                        if (tInt >= LowestIOPoint && tInt <= HighestIOPoint)
                        {
                            // Change it's InType to what was in the xml file.
                            // Note IONumber is one-based; indices are zero-based:
                            // Set the type and temperature.
                            var retvals = from UserDefinedRadio.NumberedInput retval in theRadio.Inputs where retval.IONumber == tInt select retval;
                            if (retvals.ToArray<UserDefinedRadio.NumberedInput>().Count() >= 1)
                            {
                                // Retval is the numbered input that is in the user type's collection.
                                // Set the type.
                                retvals.First<UserDefinedRadio.NumberedInput>().InType = tInput;
                                // Set the temperature if it exists in the file. It may not if the user
                                // type file was created prior to the addition of temperature to the source.
                                MHInput.AnalogTemp tTemp;
                                // A missing or unparsable temp leaves the input's current
                                // temperature in place, while its type has already been set.
                                if (curElement.Attribute(InputTempAttribute) != null &&
                                    Enum.TryParse<MHInput.AnalogTemp>(curElement.Attribute(InputTempAttribute).Value.ToString(), out tTemp))
                                {
                                    // Set temp.
                                    retvals.First<UserDefinedRadio.NumberedInput>().Temperature = tTemp;
                                }
                            }
                        }
                    }
                }
            }
            // True only when the radio holds exactly 16 inputs, whatever the file contained.
            return theRadio.Inputs.Count == HighestIOPoint;
        }
        #endregion

        #region Private properties.
        /// <summary>
        /// The cumulative set of XML tags that are downloadable must be the same
        /// case as MCT.exe uses in its known XML files.  Author's note:
        ///                   *** DO NOT CHANGE OR TRANSLATE ME! ***
        /// </summary>
        private static readonly String RootElement         = "mct_user_types";
        private static readonly String RadioElement        = "mct_user_type";
        private static readonly String NameAttribute       = "name";
        private static readonly String SwitchPowerAttribute       = "switchpower";
        private static readonly String FlashPatternsAttribute     = "numberflashpatterns";
        private static readonly String PNTElement          = "pn";
        private static readonly String NumberElement       = "number";
        private static readonly String InputRootElement    = "inputs";
        private static readonly String InputElement        = "in";
        private static readonly String InputNumberAttribute= "number";
        private static readonly String InputTypeAttribute  = "type";
        private static readonly String InputTempAttribute  = "temp";
        private static readonly String OutputRootElement   = "outputs";
        private static readonly String OutputElement       = "out";
        private static readonly String OutputNumberAttribute= "number";
        private static readonly String OutputTypeAttribute = "type";

        /// <summary>
        /// Used to limit IO points to 1-16.
        /// </summary>
        private static readonly int LowestIOPoint = 1;
        /// <summary>
        /// HighestIOPoint is also the count the radio's input and output lists must have, so
        /// changing it changes which radios load.
        /// </summary>
        private static readonly int HighestIOPoint = 16;
        #endregion
    }
}
