using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds grid.
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// Holds columns.
        /// </summary>
        private List<Column> _columns = new List<Column>();

        /// <summary>
        /// Holds rows.
        /// </summary>
        private List<Row> _rows = new List<Row>();

        /// <summary>
        /// Gets or sets a collection of columns.
        /// </summary>
        [XmlElement("column")]
        public List<Column> Columns
        {
            // This starts as an empty list. Repeated column elements in the XML are added to it.
            get
            {
                return _columns;
            }

            set
            {
                _columns = value;
            }
        }

        /// <summary>
        /// Gets or sets a collection of rows.
        /// </summary>
        [XmlElement("row")]
        public List<Row> Rows
        {
            // Rows are not checked against Columns. A row may hold a different number of cells
            // than there are columns.
            get
            {
                return _rows;
            }

            set
            {
                _rows = value;
            }
        }
    }
}
