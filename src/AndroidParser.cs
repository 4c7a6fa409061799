/*
 * Reads an Android string resource XML file into host tokens. When generating a target, it also
 * writes the translated values back into the same XML tree and saves it. ParseFile loads and
 * validates the document through IsSourceFileOk, strips unsupported elements in target mode, then
 * passes each root child to HandleStringTag, HandleStringArrayTag or HandlePluralsTag. Each
 * handler turns the stored XML text into plain token text with GetTokenText and remembers the
 * escaping style it found. In target mode the final value is converted back with GetXmlTagText in
 * that same style. The loaded document is shared through _xDocument, so IsSourceFileOk must run
 * before any cleaning or handler step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Pass.AddIn.Core;

namespace DnAndroidParser
{
    /// <summary>
    /// ParserComponent.ParseFile creates a new instance for each call, so the action and plural
    /// lists fixed in the constructor hold for one file and one action.
    /// </summary>
    internal class AndroidParser
    {
        /// <summary>
        /// Flags combine, for example InsideQuotes | EscapedNewLine. Bad is zero, so it can only be
        /// matched by equality, never by a bit test.
        /// </summary>
        [Flags]
        private enum XmlTagValueFormat
        {
            Bad = 0x00,
            Normal = 0x01,
            EscapedSigns = 0x02,
            EscapedNewLine = 0x04,
            InsideQuotes = 0x08
        }

        #region [Fields]
        private string _sourceFile;
        private enmParsingTypes _action;
        private CPAICustomFile _customFile;
        private XDocument _xDocument;

        /// <summary>
        /// Plural forms of the source and target languages. Both stay null for eVerifyParsability,
        /// and the target list is also null unless a target is being generated.
        /// </summary>
        private List<string> _sourcePluralForms;
        private List<string> _targetPluralForms; 
        #endregion

        #region [Properties]
        /// <summary>
        /// Besides checking, this getter loads the file into _xDocument with line info, which the
        /// warnings later use for line numbers. Reading it is what makes the document available.
        /// Any load exception is logged and reported as false.
        /// </summary>
        private bool IsSourceFileOk
        {
            get
            {
                if (_sourceFile == null)
                {
                    Tools.WriteErrorLog(Strings.errSourceFileNull);
                
                    return false;
                }

                if (!File.Exists(_sourceFile))
                {
                    Tools.WriteErrorLog(string.Format(Strings.errInexistentFile, _sourceFile));

                    return false;
                }

                try
                {
                    _xDocument = XDocument.Load(_sourceFile, LoadOptions.SetLineInfo);
                }
                catch (XmlException xmlex)
                {
                    Tools.WriteErrorLog(xmlex.Message);

                    return false;
                }
                catch (Exception ex)
                {
                    Tools.WriteErrorLog(ex.Message);

                    return false;
                }

                if (_xDocument == null)
                {
                    Tools.WriteErrorLog(Strings.errCantExtractXml);

                    return false;
                }

                XElement rootElement = _xDocument.Root;

                // root must be named 'resources'
                if (rootElement == null)
                {
                    Tools.WriteErrorLog(Strings.errRootNull);

                    return false;
                }
                if (rootElement.Name != "resources")
                {
                    Tools.WriteErrorLog(Strings.errRootNode);
                
                    return false;
                }
                if (!rootElement.HasElements)
                {
                    Tools.WriteErrorLog(Strings.errNoRootChildren);

                    return false;
                }

                return true;
            }
        }

        private bool IsGeneratingTarget
        {
            get
            {
                return _action == enmParsingTypes.eGenerateTarget;
            }
        } 
        #endregion

        #region [Methods]
        /// <summary>
        /// Verification returns before the plural lists are read, leaving both null. The source
        /// list comes from the identifying value of the source language id, the target list from
        /// the final value of the target language id.
        /// </summary>
        internal AndroidParser(string filename, enmParsingTypes action, CPAICustomFile customfile)
        {
            _sourceFile = filename;
            _action = action;
            _customFile = customfile;

            if (action == enmParsingTypes.eVerifyParsability)
            {
                return;
            }

            _sourcePluralForms = ((int)_customFile.GetProperty(CustFileProperty.SourceLanguageId, PropSelectionType.IdentValue)).GetPluralisationFormsList();
            _targetPluralForms = IsGeneratingTarget ? ((int)_customFile.GetProperty(CustFileProperty.TargetLanguageId, PropSelectionType.FinalValue)).GetPluralisationFormsList() : null;
        }

        internal void ParseFile()
        {
            // quick-exit part
            if (_action == enmParsingTypes.eCreateFile)
            {
                // Creating a file only registers the strings resource; the source file is never
                // opened.
                _customFile.HandleResource(Constants.AndroidStrings, Constants.Strings, 0, 0);
                return;
            }

            // The same HandleResource call as the create path returns the resource that every
            // token of this file is added to. The icon string joins the add-in ident set in
            // AddInComponent.Initialize with the "Android" icon id handled by GetIconHandle.
            CPAIResource stringsResource = _customFile.HandleResource(Constants.AndroidStrings, Constants.Strings, 0, 0);

            // resource icon
            stringsResource.SetProperty((enmResourceProperties)(-47), "Android Resource File Parser:Android");

            // load and check xml
            if (!IsSourceFileOk)
            {
                // The exact reason has already been logged; ParserComponent maps this exception to
                // Constants.FileCheckFailed.
                throw new FileCheckFailedException();
            }

            // clean xml
            if (IsGeneratingTarget)
            {
                // Cleaning runs before any token is read, so elements removed here produce neither
                // tokens nor output in the saved target.
                CleanXmlRoot(_xDocument);
            }

            // Holds the text of the latest comment node, which becomes the hint of the next string
            // element. It stays pending across string-array and plurals elements, and a later
            // comment replaces it.
            string lastTokenComment = null;

            // Nodes() yields comments and elements in document order, which lets a comment precede
            // the element it describes.
            foreach (XNode xNode in _xDocument.Root.Nodes())
            {
                if (xNode.NodeType == XmlNodeType.Element)
                {
                    XElement xElement = xNode as XElement;

                    if (xElement != null)
                    {
                        string localName = xElement.Name.LocalName;

                        switch (localName)
                        {
                            case "string":
                                HandleStringTag(stringsResource, xElement, ref lastTokenComment);
                                break;
                            case "string-array":
                                HandleStringArrayTag(stringsResource, xElement);
                                break;
                            case "plurals":
                                HandlePluralsTag(stringsResource, xElement);
                                break;
                            default:
                                break;
                        }
                    }
                }

                if (xNode.NodeType == XmlNodeType.Comment)
                {
                    XComment xComment = xNode as XComment;

                    if (xComment != null)
                    {
                        lastTokenComment = xComment.Value;
                    }
                }
            }

            // The handlers have already rewritten values inside _xDocument, so saving the whole
            // document yields the target file with its layout and comments, minus whatever
            // cleaning removed.
            if (!IsGeneratingTarget)
            {
                // nothing more to do for read-only action
                return;
            }

            // save the document
            _xDocument.Save(_customFile.GetTargetFile());
        }

        /// <summary>
        /// Turns one string element into one token keyed by its name attribute. Elements without a
        /// name, or whose value GetTokenText reports as Bad, produce no token and leave any pending
        /// comment in place for the next string.
        /// </summary>
        private void HandleStringTag(CPAIResource resource, XElement xElement, ref string lastTokenComment)
        {
            XAttribute nameAttribute = xElement.Attribute("name");
            if (nameAttribute == null) return;

            XmlTagValueFormat detectedXmlTagValueFormat = XmlTagValueFormat.Normal;

            string tokenName = nameAttribute.Value;
            string tokenText = GetTokenText(xElement.Value, ref detectedXmlTagValueFormat);

            // GetTokenText sets Bad only in its ContainsUnescapedApostrophe branch, and because
            // Bad is zero this equality test is the only way to detect it.
            if (detectedXmlTagValueFormat == XmlTagValueFormat.Bad)
            {
                Tools.WriteWarningLog(string.Format(Strings.wrnBadXmlTagValueFormat, xElement.Value, ((IXmlLineInfo)xElement).LineNumber));
                return;
            }

            // add token
            CPAIToken currToken = resource.GetToken(0, true);
            // Key, source text, hint and highlight are all set before resource.HandleToken() is
            // called; the final value is read back only after that call.
            currToken.SetProperty(enmTokenProperties.Key, tokenName);
            currToken.SetProperty(enmTokenProperties.SourceText, tokenText);
            
            // Hint
            if (lastTokenComment != null)
            {
                currToken.SetProperty(enmTokenProperties.CommentString, lastTokenComment);
                lastTokenComment = null;
            }

            // highlight info
            if (!xElement.Value.Equals(string.Empty))
            {
                currToken.SetHighlightInfo(xElement);
            }

            resource.HandleToken();

            if (!IsGeneratingTarget)
            {
                return;
            }

            // take the new value
            string newValue = (string) currToken.GetProperty(enmTokenProperties.SourceText, PropSelectionType.FinalValue);

            // The final value is re-escaped in the style detected in the source, so a value that
            // was read from inside quotes is written back inside quotes.
            xElement.SetValue(GetXmlTagText(newValue, detectedXmlTagValueFormat));
        }

        /// <summary>
        /// Each accepted item becomes its own token, all sharing the array's name as key, in item
        /// order. An item with a Bad value is skipped with a warning while the remaining items are
        /// still processed.
        /// </summary>
        private void HandleStringArrayTag(CPAIResource resource, XElement xElement)
        {
            XAttribute nameAttribute = xElement.Attribute("name");
            if (nameAttribute == null) return;
            // An array with no child elements produces no tokens and is left untouched.
            if (!xElement.HasElements) return;

            if (IsGeneratingTarget)
            {
                // In target mode this removes every child that is not an attribute-less item, so
                // the XML then matches what the query below accepts. Outside target mode the query
                // alone filters and the XML is left as it is.
                CleanStringArrayTag(xElement);
            }

            // take only 'item' elements with NO attributes,
            // all remaining node types will be shrugged
            IEnumerable<XElement> itemElements = from x in xElement.Elements()
                                                 where x.Name == "item" && !x.HasAttributes
                                                 select x;

            string tokenName = nameAttribute.Value;

            // handle all 'item' elements
            foreach (XElement item in itemElements)
            {
                // determine the value
                XmlTagValueFormat detectedXmlTagValueFormat = XmlTagValueFormat.Normal;
                string tokenText = GetTokenText(item.Value, ref detectedXmlTagValueFormat);

                if (detectedXmlTagValueFormat == XmlTagValueFormat.Bad)
                {
                    Tools.WriteWarningLog(string.Format(Strings.wrnBadXmlTagValueFormat, item.Value, ((IXmlLineInfo)item).LineNumber));
                    continue;
                }

                // add token
                CPAIToken currToken = resource.GetToken(0, true);
                currToken.SetProperty(enmTokenProperties.Key, tokenName);
                currToken.SetProperty(enmTokenProperties.SourceText, tokenText);

                // highlight info
                currToken.SetHighlightInfo(item);

                resource.HandleToken();

                if (!IsGeneratingTarget)
                {
                    // Outside target mode the item text is never changed.
                    continue;
                }

                string newValue = (string)currToken.GetProperty(enmTokenProperties.SourceText, PropSelectionType.FinalValue);

                item.SetValue(GetXmlTagText(newValue, detectedXmlTagValueFormat));
            }
        }

        /// <summary>
        /// Walks the six plural forms in fixed order rather than the XML's own items, producing one
        /// token per form keyed name.form; a plurals element named songs gives songs.one,
        /// songs.other and so on. In target mode it also reshapes the element to the target
        /// language's forms.
        /// </summary>
        private void HandlePluralsTag(CPAIResource resource, XElement xElement)
        {
            XAttribute nameAttribute = xElement.Attribute("name");
            if (nameAttribute == null) return;

            string tokenName = nameAttribute.Value;

            if (!xElement.HasElements) return;

            if (IsGeneratingTarget)
            {
                CleanPluralsTag(xElement);
            }

            // take only 'item' elements with only 'quantity' attribute, 
            // all remaining node types will be shrugged
            List<XElement> items = (from x in xElement.Elements()
                                    where x.Name == "item" && x.Attribute("quantity") != null && x.Attributes().Count() == 1
                                    select x).ToList();

            // Holds the latest item in form order, so a newly created item goes right after the
            // previous form's item and the output keeps the zero, one, two, few, many, other
            // order.
            XElement lastItem = null; // used during target language generation

            // handle all 'item' elements
            foreach (string pluralForm in Constants.AllPluralForms)
            {
                // During generation of the target language:
                // remove plural forms that don't exist for the target language
                if (IsGeneratingTarget && !_targetPluralForms.Contains(pluralForm))
                {
                    // A form the target language lacks is removed from the output with a warning
                    // and gets no token.
                    XElement xElementToDelete = items.FirstOrDefault(x => x.Attribute("quantity").Value == pluralForm);
                    if (xElementToDelete != null)
                    {
                        Tools.WriteWarningLog(string.Format(Strings.wrnIgnoredUnsupportedPluralForm, pluralForm, ((IXmlLineInfo)xElementToDelete).LineNumber));
                        xElementToDelete.Remove();
                    }
                    continue;
                }

                // items was collected before any insertion or removal, and each form is looked up
                // only once, so edits to the tree during the loop do not disturb later lookups.
                XElement pluralItem = items.FirstOrDefault(x => x.Attribute("quantity").Value == pluralForm);

                // missing items are added (as empty 'item' tags) during target language generation
                if (pluralItem == null)
                {
                    if (IsGeneratingTarget)
                    {
                        // Example: source items one and other, target forms one, few and other.
                        // The form few is missing, so an empty item with quantity few is created
                        // after the one item. After its value is written, lastItem moves to it,
                        // ready for other.
                        pluralItem = new XElement("item", new XAttribute("quantity", pluralForm));

                        if (lastItem != null)
                        {
                            lastItem.AddAfterSelf(pluralItem);
                        }
                        else
                        {
                            // With no earlier item, the new item becomes the first child.
                            xElement.AddFirst(pluralItem);
                        }
                    }
                }
                else
                {
                    lastItem = pluralItem;
                }

                string pluralTokenName = tokenName + "." + pluralForm;

                // Outside target mode a missing form still yields a token, and its source text is
                // empty.
                string itemText = pluralItem == null ? string.Empty : pluralItem.Value;

                if (_sourcePluralForms != null && _sourcePluralForms.Contains(pluralForm) && pluralItem != null)
                {
                    itemText = pluralItem.Value;
                }

                // determine the value
                XmlTagValueFormat detectedXmlTagValueFormat = XmlTagValueFormat.Normal;
                string tokenText = GetTokenText(itemText, ref detectedXmlTagValueFormat);

                // A Bad value is skipped only when an item exists, since the warning needs that
                // item's value and line number.
                if (detectedXmlTagValueFormat == XmlTagValueFormat.Bad && pluralItem != null)
                {
                    Tools.WriteWarningLog(string.Format(Strings.wrnBadXmlTagValueFormat, pluralItem.Value, ((IXmlLineInfo)pluralItem).LineNumber));
                    continue;
                }

                // add token
                CPAIToken currToken = resource.GetToken(0, true);
                currToken.SetProperty(enmTokenProperties.Key, pluralTokenName);
                currToken.SetProperty(enmTokenProperties.SourceText, tokenText);

                // highlight info
                currToken.SetHighlightInfo(pluralItem);

                resource.HandleToken();

                if (!IsGeneratingTarget || pluralItem == null)
                {
                    continue;
                }

                string newValue = (string)currToken.GetProperty(enmTokenProperties.SourceText, PropSelectionType.FinalValue);

                pluralItem.Value = GetXmlTagText(newValue, detectedXmlTagValueFormat);
                // Written items, created ones included, become the anchor for inserting the next
                // missing form.
                lastItem = pluralItem;
            }
        }

        /// <summary>
        /// Reverses GetTokenText. Any real newline is first turned back into \n when EscapedNewLine
        /// is set. After that, the first of Normal, InsideQuotes and EscapedSigns that is set
        /// decides how the value is returned.
        /// </summary>
        private static string GetXmlTagText(string text, XmlTagValueFormat xmlTagValueFormat)
        {
            if (xmlTagValueFormat == XmlTagValueFormat.Bad)
            {
                // shouldn't ever reach this point, but just in case 
                return string.Empty;
            }

            if ((xmlTagValueFormat & XmlTagValueFormat.EscapedNewLine) == XmlTagValueFormat.EscapedNewLine)
            {
                text = text.Replace("\n", "\\n");
            }

            if ((xmlTagValueFormat & XmlTagValueFormat.Normal) == XmlTagValueFormat.Normal)
            {
                // Apostrophes and double quotes get a backslash. Newlines are escaped here too,
                // which changes nothing if the EscapedNewLine step above has already replaced
                // them.
                return text.Replace("'", "\\'").Replace("\"", "\\\"").Replace("\n", "\\n");
            }

            if ((xmlTagValueFormat & XmlTagValueFormat.InsideQuotes) == XmlTagValueFormat.InsideQuotes)
            {
                // Example: the raw value "Hi\nthere", in quotes with a literal backslash-n, was
                // read as InsideQuotes | EscapedNewLine. The newline becomes \n again, the Normal
                // bit is clear (0x0C & 0x01 is 0), and wrapping the text in quotes restores the
                // original.
                return "\"" + text + "\"";
            }

            if ((xmlTagValueFormat & XmlTagValueFormat.EscapedSigns) == XmlTagValueFormat.EscapedSigns)
            {
                return text.Replace("'", "\\'").Replace("\"", "\\\"").Replace("\n", "\\n");
            }

            return text;    // good 4 EscapedNewLine relict format
        }

        /// <summary>
        /// Turns raw element text into token text and records in the ref argument how it was
        /// escaped. First the base format is picked: surrounding quotes are stripped
        /// (InsideQuotes), a Bad value returns unchanged, or escaped \' and \" are unescaped
        /// (EscapedSigns); otherwise the caller's Normal stays. Any literal \n then adds
        /// EscapedNewLine and becomes a real newline.
        /// </summary>
        private static string GetTokenText(string text, ref XmlTagValueFormat xmlTagValueFormat)
        {
            // Length > 1 stops a lone double quote from counting as both opening and closing
            // quote. The two-character value "" gives empty text with InsideQuotes.
            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                text = text.Substring(1, text.Length - 2);
                xmlTagValueFormat = XmlTagValueFormat.InsideQuotes;
            }
            else if (text.ContainsUnescapedApostrophe())
            {
                // Returning here skips the newline step, and every caller drops the value with a
                // warning.
                xmlTagValueFormat = XmlTagValueFormat.Bad;
                return text;
            }
            else if (text.Contains(@"\'") || text.Contains("\\\""))
            {
                text = text.Replace(@"\'", "'").Replace("\\\"", "\"");
                xmlTagValueFormat = XmlTagValueFormat.EscapedSigns;
            }

            if (text.Contains(@"\n"))
            {
                xmlTagValueFormat |= XmlTagValueFormat.EscapedNewLine;
                return text.Replace(@"\n", "\n");
            }

            return text;       // good 4 InsideQuotes or Normal format
        }

        // Cleaning methods are in use mostly for generating target language
        private static void CleanXmlRoot(XDocument xDocument)
        {
            // allow tags that are present in file template; other tags are removed
            List<string> allowedTags = new List<string> { "string", "string-array", "plurals" };
            // Only element children are removed, so root comments survive and can still serve as
            // hints. After the three passes each root child is a string, string-array or plurals
            // element whose single attribute is name; an element carrying name plus a second
            // attribute is dropped by the attribute count pass.
            RemoveChildrenExceptTags(xDocument.Root, allowedTags);

            // remove all root children that don't have exactly one attribute
            RemoveChildrenBadTagNames(xDocument.Root, null);

            // remove all root children without 'name' attribute
            RemoveChildrenWithoutAttribute(xDocument.Root, "name");
        }

        /// <summary>
        /// Keeps only item children with exactly one attribute, quantity, whose value is one of the
        /// six plural forms. The last pass catches items whose single attribute is something else,
        /// which the value pass keeps because it only acts when quantity is present.
        /// </summary>
        private static void CleanPluralsTag(XElement xElement)
        {
            RemoveChildrenBadTagNames(xElement, "item");
            RemoveChildrenExceptAttributes(xElement, "quantity", Constants.AllPluralForms);
            RemoveChildrenWithoutAttribute(xElement, "quantity");
        }

        private static void CleanStringArrayTag(XElement xElement)
        {
            // An attribute count of 0 removes any item that carries an attribute, matching the
            // attribute-less filter in HandleStringArrayTag.
            RemoveChildrenBadTagNames(xElement, "item", 0);
        }

        /// <summary>
        /// With goodName null only the attribute count is checked; otherwise the name test comes
        /// first, so each removed element logs one warning, for the first test it fails.
        /// </summary>
        private static void RemoveChildrenBadTagNames(XElement xElement, string goodName, int nrAttributes = 1)
        {
            xElement.Elements().Where(elem =>
                {
                    if (goodName != null && elem.Name != goodName)
                    {
                        Tools.WriteWarningLog(string.Format(Strings.wrnBadTagName, elem, goodName));
                        return true;
                    }

                    if (elem.Attributes().Count() != nrAttributes)
                    {
                        Tools.WriteWarningLog(string.Format(Strings.wrnWrongNumberAttributes, elem, nrAttributes));
                        return true;
                    }

                    return false;
                }).Remove();
        }

        /// <summary>
        /// Elements lacking the attribute are kept here; RemoveChildrenWithoutAttribute deals with
        /// them.
        /// </summary>
        private static void RemoveChildrenExceptAttributes(XElement xElement, string attrName, ICollection<string> allowedValues)
        {
            xElement.Elements().Where(elem =>
                {
                    XAttribute xAttribute = elem.Attribute(attrName);
                    bool shouldBeRemoved = xAttribute != null && !allowedValues.Contains(xAttribute.Value);

                    if (shouldBeRemoved)
                    {
                        Tools.WriteWarningLog(string.Format(Strings.wrnBadAttributeName, xAttribute.Value, attrName, string.Join(", ", allowedValues)));
                    }

                    return shouldBeRemoved;
                }).Remove();
        }

        private static void RemoveChildrenWithoutAttribute(XElement xElement, string attrName)
        {
            xElement.Elements().Where(elem =>
                {
                    XAttribute xAttribute = elem.Attribute(attrName);
                    bool shouldBeRemoved = xAttribute == null;

                    if (shouldBeRemoved)
                    {
                        Tools.WriteWarningLog(string.Format(Strings.wrnAttributeMissing, elem, attrName));
                    }

                    return shouldBeRemoved;
                }).Remove();
        }

        /// <summary>
        /// Walks Nodes() but removes only elements whose local name is not listed, so comments and
        /// text nodes remain.
        /// </summary>
        private static void RemoveChildrenExceptTags(XElement xElement, ICollection<string> exceptedElementTagNames)
        {
            if (xElement == null)
            {
                return;
            }

            xElement.Nodes().Where(node =>
                {
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        XElement childElement = node as XElement;

                        if (childElement != null && !exceptedElementTagNames.Contains(childElement.Name.LocalName))
                        {
                            Tools.WriteWarningLog(string.Format(Strings.wrnUnexpectedTagName, childElement, string.Join(", ", exceptedElementTagNames)));
                            return true;
                        }
                    }

                    return false;
                }).Remove();
        }
        #endregion
    }
}
