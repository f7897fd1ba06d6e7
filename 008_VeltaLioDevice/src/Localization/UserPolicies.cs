/*
 * Reads user-interface policy XML elements and saves their localized strings through
 * Locale.Instance. The first attribute of each element is parsed as a hexadecimal number to choose
 * a category. Customize, CoBrowse, IMChat, NativeChat, QA and Support each have every string child
 * saved, while Talk, Text and any unmatched value save nothing. Each save receives three values:
 * the element's first-attribute text unchanged, the last attribute of the string element, and that
 * element's text.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace VeltaLio.Device.Localization
{
    public class UserPolicies
    {
        /// <summary>
        /// Both the string-list and string children are looked up in this namespace; children in
        /// any other namespace are not found.
        /// </summary>
        private static XNamespace ns4 = @"http://veltalio.com/XMLSchema/device/UserInterfacePolicy10";

        public static void ParseAndSaveUserInterfacePolicy(IEnumerable<XElement> userInterfacePolicy)
        {
            // The sequence is enumerated once, in order; records from earlier elements are already
            // saved if a later element throws.
            foreach (XElement element in userInterfacePolicy)
            {
                // The attribute is read as base 16, so "1F" gives 31, which is then matched
                // against the AString values. An element with no attributes, or with text that is
                // not hexadecimal, throws here.
                int langstringlist = System.Convert.ToInt32(element.FirstAttribute.Value, 16);
                switch (langstringlist)
                {
                    case (int)AString.Customize:
                        {
                            // Each matched element must have a string-list child; without one,
                            // Element returns null and the Elements call on it throws.
                            foreach (XElement element3 in element.Element(ns4 + "string-list").Elements(ns4 + "string"))
                            {
                                // The category is passed as its original hex text, not the parsed
                                // number. The record key is whichever attribute comes last on the
                                // string element, so attribute order in the XML matters.
                                Locale.Instance.SaveLanguageRecord(element.FirstAttribute.Value, element3.LastAttribute.Value, element3.Value);
                            }

                        }
                        break;
                    case (int)AString.CoBrowse:
                        {
                            foreach (XElement element4 in element.Element(ns4 + "string-list").Elements(ns4 + "string"))
                            {
                                Locale.Instance.SaveLanguageRecord(element.FirstAttribute.Value, element4.LastAttribute.Value, element4.Value);
                            }
                        }
                        break;
                    case (int)AString.IMChat:
                        {
                            foreach (XElement element5 in element.Element(ns4 + "string-list").Elements(ns4 + "string"))
                            {
                                Locale.Instance.SaveLanguageRecord(element.FirstAttribute.Value, element5.LastAttribute.Value, element5.Value);
                            }

                        }
                        break;
                    case (int)AString.NativeChat:
                        {
                            foreach (XElement element6 in element.Element(ns4 + "string-list").Elements(ns4 + "string"))
                            {
                                Locale.Instance.SaveLanguageRecord(element.FirstAttribute.Value, element6.LastAttribute.Value, element6.Value);
                            }

                        }
                        break;
                    case (int)AString.QA:
                        {
                            foreach (XElement element7 in element.Element(ns4 + "string-list").Elements(ns4 + "string"))
                            {
                                Locale.Instance.SaveLanguageRecord(element.FirstAttribute.Value, element7.LastAttribute.Value, element7.Value);
                            }

                        }
                        break;
                    case (int)AString.Support:
                        {
                            foreach (XElement element8 in element.Element(ns4 + "string-list").Elements(ns4 + "string"))
                            {
                                Locale.Instance.SaveLanguageRecord(element.FirstAttribute.Value, element8.LastAttribute.Value, element8.Value);
                            }

                        }
                        break;

                    // Talk and Text are recognized but save nothing, just as values matching no
                    // case fall through without any effect.
                    case (int)AString.Talk:
                    case (int)AString.Text:
                        break;
                }
            }
        }
    }
}
