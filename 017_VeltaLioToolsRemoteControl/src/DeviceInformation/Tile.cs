using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds tile.
    /// </summary>
    public class Tile
    {
        /// <summary>
        /// Holds group.
        /// </summary>
        private List<Group> _groups = new List<Group>();

        /// <summary>
        /// Gets or sets a collection of groups.
        /// </summary>
        [XmlElement("group")]
        public List<Group> Groups
        {
            // This starts empty. The dump adds its blank lines and padding only when this list has
            // entries.
            get
            {
                return _groups;
            }

            set
            {
                _groups = value;
            }
        }
    }
}
