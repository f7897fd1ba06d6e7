using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds column.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class.
        /// </summary>
        public Column()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class.
        /// </summary>
        /// <param name="name">Name column.</param>
        public Column(string name)
        {
            // Id stays 0 when this constructor is used.
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Column"/> class.
        /// </summary>
        /// <param name="name">Name column.</param>
        /// <param name="id">Id of column.</param>
        public Column(string name, int id)
        {
            Name = name;
            // Id is never read by the dump. Only Name appears in the header line.
            Id = id;
        }

        /// <summary>
        /// Gets or sets Column name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name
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
            // A missing or non-numeric id attribute is handled by XmlSerializer. An absent one
            // leaves 0.
            get;
            set;
        }
    }
}
