using System;
using System.Text;
using System.Xml.Serialization;

using VeltaLio.Diagnostics;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// <para>
    /// This is the root element to a device information extension It has a
    /// name attribute which specifies name of this extension.  A list of elements is contained
    /// within this extension.
    ///  Device Certificate Result Parsed
    ///  <device-extension name=" Device Certificate Result Parsed " >
    ///    <extension-block>
    ///      <grid>
    ///        <column name="Issuer" id="1"/>
    ///        <column name="Subject" id="2" />
    ///        <column name="Valid from" id = "3" />
    ///        <column name="Valid Till" id = "4"/>
    ///        <row>
    ///          <cell name="Issuer" value="My Issuer Value"/>
    ///          <cell name="Subject" value="My Subject Value" />
    ///          <cell name="Valid from" value = " MyValid from Value" />
    ///          <cell name="Valid Till" value = "My Valid Till Value" />
    ///        </row>
    ///        <row>
    ///          <cell name="Issuer" value="My Issuer Value" />
    ///          <cell name="Subject" value="My Subject Value" />
    ///          <cell name="Valid from" value = " MyValid from Value" />
    ///          <cell name="Valid Till" value = "My Valid Till Value" />
    ///        </row>
    ///      </grid>
    ///      <tile>
    ///        <group>
    ///          <element name="Complete Extension Block" value="MyValue">
    ///            <element-extension>
    ///              <tile>
    ///                <group>
    ///                  <element name="Complete grid block with tile extension" value="My Value">
    ///                    <element-extension>
    ///                      <tile>
    ///                        <group>
    ///                          <element name="Element Name 1" value="Element Name 1 Value" />
    ///                          <element name = "Element Name 2" value = "Element Name 1 Value" />
    ///                          <element name = "Element Name 3" value = "Element Name 1 Value" />
    ///                        </group>
    ///                      </tile>
    ///                    </element-extension>
    ///                  </element>
    ///                </group>
    ///              </tile>
    ///            </element-extension>
    ///          </element>
    ///        </group>
    ///      </tile>
    ///    </extension-block>
    ///  </device-extension>
    /// </para>
    /// </summary>
    [XmlRoot("device-extension", IsNullable = true)]
    public class DeviceExtension
    {
        /// <summary>
        /// Holds configuration of extension.
        /// </summary>
        private Extension _ext = new Extension();

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [XmlAttribute("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the extension block.
        /// </summary>
        [XmlElement("extension-block")]
        public Extension Extension
        {
            // This returns the shared instance, not a copy, so changes through it affect the dump.
            get
            {
                return _ext;
            }

            set
            {
                _ext = value;
            }
        }

        /// <summary>
        /// Gets the export type.
        /// </summary>
        public static ExportType ExportType { get; internal set; }

        /// <summary>
        /// object used for lock statement
        /// </summary>
        private static object dumpLock = new object();

        /// <summary>
        /// Dump to log the device extension.
        /// </summary>
        /// <param name="devExt">Refers to DeviceExtension.</param>
        public static void Dump(DeviceExtension devExt)
        {
            StringBuilder sb = new StringBuilder();
            // The public dump always uses the TXT layout and, as a side effect, leaves the shared
            // ExportType set to TXT.
            DeviceExtension.Dump(devExt, sb, ExportType.TXT);

            // Logging under the same lock keeps two concurrent dumps from interleaving their text
            // in the log.
            lock (dumpLock)
            {
                Logger.Log(sb.ToString(), null);
            }
        }

        /// <summary>
        /// Dump to log the device extension.
        /// </summary>
        /// <param name="devExt">Refers to DeviceExtension.</param>
        /// <param name="sb">Receives the dump.</param>
        /// <param name="exportType">Refers to export type.</param>
        internal static void Dump(DeviceExtension devExt, StringBuilder sb, ExportType exportType)
        {
            // DumpExt and DumpElements read the static ExportType instead of taking a parameter,
            // so setting it and walking the tree must happen inside one lock.
            lock (dumpLock)
            {
                try
                {
                    // This value stays in effect after the call and is visible to every later
                    // reader of the property.
                    ExportType = exportType;
                    sb.AppendLine("DeviceExtension Log");
                    sb.AppendLine("--------------------------------------------------------------------------------");

                    // A null extension writes "NULL" between the two separator lines.
                    if (devExt == null)
                    {
                        sb.AppendLine("NULL");
                    }
                    else
                    {
                        // attributes
                        sb.AppendLine("Extension Name : " + devExt.Name);

                        // dump the extension with a level of 0
                        // (first element and top node)
                        DeviceExtension.DumpExt(devExt.Extension, 0, sb);
                    }

                    // The closing separator is written only when no exception occurred.
                    sb.AppendLine("--------------------------------------------------------------------------------");
                }
                catch (Exception ex)
                {
                    // On an exception the walk stops and sb keeps whatever was appended up to that
                    // point.
                    Logger.Log("DeviceInfoExtension.Dump: " + ex, null);
                }
            }
        }

        /// <summary>
        /// Dump device extension.
        /// </summary>
        /// <param name="ext">Device extension.</param>
        /// <param name="col">Column.</param>
        /// <param name="sb">Receives the dump.</param>
        internal static void DumpExt(Extension ext, int col, StringBuilder sb)
        {
            // Columns
            if (ext.Grid.Columns.Count > 0)
            {
                // The column header starts on a new line, indented by col tabs: col 2 gives two
                // tabs.
                sb.AppendLine();
                sb.Append(new string('\t', col));
            }

            foreach (Column c in ext.Grid.Columns)
            {
                // TXT puts " | " before each column name; other export types write the names
                // separated by tabs only.
                if (ExportType == ExportType.TXT)
                {
                    sb.Append(" | " + c.Name + "\t");
                }
                else
                {
                    sb.Append(c.Name + "\t");
                }
            }

            if (ext.Grid.Columns.Count > 0)
            {
                sb.AppendLine();
                // The separator is 16 dashes per column: 4 columns give 64 dashes.
                sb.Append(new string('\t', col));

                // seperator
                sb.AppendLine(new string('-', ext.Grid.Columns.Count * 16));
            }

            // Rows
            foreach (Row r in ext.Grid.Rows)
            {
                // Each row's cells are written on one line, and every later cell is indented
                // further.
                DeviceExtension.DumpElements(r.Cells, true, col, sb);
            }

            // Tile
            if (ext.Tile.Groups.Count > 0)
            {
                sb.AppendLine();
            }

            foreach (Group g in ext.Tile.Groups)
            {
                // Group headers are indented by twice the level: col 1 gives two tabs, col 0 gives
                // none.
                sb.Append(new string('\t', col * 2));

                // Group name
                if (ExportType == ExportType.TXT)
                {
                    sb.AppendLine(" | Group Name : " + g.Name);
                }
                else
                {
                    sb.AppendLine("Group Name : " + g.Name);
                }

                sb.Append(new string('\t', col * 2));
                sb.AppendLine("-------------------------------");

                // Dump the elements of this group
                DeviceExtension.DumpElements(g.Elements, false, col + 1, sb);

                // new line to seperate the groups
                sb.AppendLine();
            }

            // indent columns for total extension dump
            if (ext.Tile.Groups.Count > 0)
            {
                // After the groups, col*4 tabs are added to pad what follows; at col 0 nothing is
                // added.
                sb.Append(new string('\t', col * 4));
            }
        }

        /// <summary>
        /// Dump device extension.
        /// </summary>
        /// <param name="elements">Elements.</param>
        /// <param name="isRow">true if row; otherwise false.</param>
        /// <param name="col">Column.</param>
        /// <param name="sb">Receives the dump.</param>
        internal static void DumpElements(System.Collections.Generic.IEnumerable<Element> elements, bool isRow, int col, StringBuilder sb)
        {
            // Grid, Tile and their lists must be non-null; the field initializers give empty ones
            // when the XML leaves them out.
            sb.Append(new string('\t', col));

            foreach (Element e in elements)
            {
                if (ExportType == ExportType.TXT)
                {
                    sb.Append(" | " + e.Name + ", " + e.Value + "\t");
                }
                else
                {
                    sb.Append(e.Name + "\t" + e.Value + "\t");
                }

                // This recurses into the element's nested extension. Depth is limited only by how
                // deeply the input is nested.
                DumpExt(e.Extension, col, sb);

                if (isRow)
                {
                    // In a row, each cell's nested content is indented one tab more than the cell
                    // before it: the third cell uses col+2.
                    col++;
                }

                if (!isRow)
                {
                    // Each group element goes on its own line, re-indented at the current level.
                    sb.AppendLine();
                    sb.Append(new string('\t', col));
                }
            }

            sb.AppendLine();
        }
    }
}
