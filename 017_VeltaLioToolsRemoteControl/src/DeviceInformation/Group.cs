using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds group.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Holds elements.
        /// </summary>
        private List<Element> _elements = new List<Element>();

        /// <summary>
        /// Gets or sets Group name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            // This is a null name unless the XML sets it. A null name is printed as an empty
            // label.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        [XmlAttribute("id")]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a collection of elements.
        /// </summary>
        [XmlElement("element")]
        public List<Element> Elements
        {
            // Elements are dumped one level deeper than the group header, each on its own line.
            get
            {
                return _elements;
            }

            set
            {
                // Assigning null here would break DumpElements, which enumerates this list.
                _elements = value;
            }
        }
    }
}
