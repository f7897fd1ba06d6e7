using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Hold Row.
    /// </summary>
    public class Row
    {
        /// <summary>
        /// Hold cells.
        /// </summary>
        private List<Element> _cells = new List<Element>();

        /// <summary>
        /// Gets or sets a collection of cells.
        /// </summary>
        [XmlElement("cell")]
        public List<Element> Cells
        {
            // Row cells reuse Element, so every cell may carry its own nested extension.
            get
            {
                return _cells;
            }

            set
            {
                // Assigning null here would break DumpElements for this row.
                _cells = value;
            }
        }
    }
}
