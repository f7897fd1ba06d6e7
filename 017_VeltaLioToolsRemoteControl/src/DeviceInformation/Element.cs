using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Hold element.
    /// </summary>
    public class Element
    {
        /// <summary>
        /// Holds extension.
        /// </summary>
        private Extension _ext = new Extension();

        /// <summary>
        /// Initializes a new instance of the <see cref="Element"/> class.
        /// </summary>
        public Element()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Element"/> class.
        /// </summary>
        /// <param name="name">Name element.</param>
        public Element(string name)
        {
            // Value and Extension are left at their defaults: a null value and an empty extension.
            this.Name = name;
        }

        /// <summary>
        /// Gets or sets Element name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Element value.
        /// </summary>
        [XmlAttribute("value")]
        public string Value
        {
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
        /// Gets or sets Element Extension value.
        /// </summary>
        [XmlElement("element-extension")]
        public Extension Extension
        {
            // This is non-null by default, so the recursive dump can always descend. The recursion
            // stops when this extension has no columns, rows or groups.
            get
            {
                return _ext;
            }

            set
            {
                // Setting this to null would make DumpExt throw when it reaches this element.
                _ext = value;
            }
        }
    }
}
