using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds configuration of extension.
    /// </summary>
    public class Extension
    {
        /// <summary>
        /// Holds grid.
        /// </summary>
        private Grid _grid = new Grid();

        /// <summary>
        /// Holds tile.
        /// </summary>
        private Tile _tile = new Tile();

        /// <summary>
        /// Gets or sets grid.
        /// </summary>
        [XmlElement("grid")]
        public Grid Grid
        {
            // This returns the live instance, which holds an empty grid unless the XML supplies a
            // grid element.
            get
            {
                return _grid;
            }

            set
            {
                _grid = value;
            }
        }

        /// <summary>
        /// Gets or sets tile.
        /// </summary>
        [XmlElement("tile")]
        public Tile Tile
        {
            // This starts as an empty tile, so the dump code can read Groups without a null check.
            get
            {
                return _tile;
            }

            set
            {
                // Setting this to null would make the dump code throw when it reads Groups.
                _tile = value;
            }
        }
    }
}
