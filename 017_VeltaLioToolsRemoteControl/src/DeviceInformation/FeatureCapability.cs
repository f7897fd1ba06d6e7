using VeltaLio.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.CodecInfo;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.ExperienceController;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Streaming;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.WhiteBoard;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.WhiteBoard.Images;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.WhiteBoard.Shapes;
namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// XmlSerializer creates the object through its parameterless constructor and then overwrites
    /// only what the XML contains. Every field initializer in this file is therefore also the value
    /// a reader gets when the sender leaves out that attribute or element. Changing an initializer
    /// changes how older documents are read.
    /// </summary>
    [XmlRoot("feature-capability", IsNullable = true)]
    public class FeatureCapability
    {
        /// <summary>
        /// If a document has no "version" attribute, the value stays "1.1" after parsing, so a
        /// missing attribute looks the same as an explicit "1.1".
        /// </summary>
        [XmlAttribute("version")]
        public string Version = "1.1";
        [XmlAttribute("protocol-version")]
        public string ProtocolVersion = "1.0";
        /// <summary>
        /// A missing "auth-mode" attribute leaves this at 0.
        /// </summary>
        [XmlAttribute("auth-mode")]
        public int AuthMode;
        /// <summary>
        /// This defaults to true, so a document without "auth-required" is read as requiring
        /// authentication. Most other flags in this file default to false instead.
        /// </summary>
        [XmlAttribute("auth-required")]
        public bool isAuthRequired = true;

        // Device properties
        [XmlElement("device")]
        public Device device = new Device();

        /// <summary>
        /// Nested types must stay public and keep a parameterless constructor, or XmlSerializer
        /// cannot build the FeatureCapability type.
        /// </summary>
        public class Device
        {
            /// <summary>
            /// Represents the screen resolution width.
            /// </summary>
            [XmlAttribute("screen-width")]
            public int ScreenWidth;
            /// <summary>
            /// Represents the screen resolution height.
            /// </summary>
            [XmlAttribute("screen-height")]
            public int ScreenHeight;

            /// <summary>
            /// A missing &lt;os&gt; element leaves Name and Version as empty strings, not null.
            /// </summary>
            [XmlElement("os")]
            public OS os = new OS();
            /// <summary>
            /// Both attributes default to empty strings.
            /// </summary>
            public class OS
            {
                /// <summary>
                /// Name of the operating system that the remote client program is running on.
                /// </summary>
                [XmlAttribute("Name")]
                public string Name = "";
                /// <summary>
                /// Version of the operating system that the remote client program is running on.
                /// </summary>
                [XmlAttribute("Version")]
                public string Version = "";
            }
        }

        /// <summary>
        /// Enumerates the availability of Remote Control features.
        /// </summary>
        [XmlElement("rc")]
        public RC rc = new RC();
        /// <summary>
        /// Each capability element is created eagerly, so after parsing none of these members is
        /// null, even when the element is missing from the XML. A missing element just leaves the
        /// nested object's defaults in place.
        /// </summary>
        public class RC
        {
            /// <summary>
            /// Enum holding the mode of user consent
            /// </summary>
            public enum ConsentMode
            {
                /// <summary>
                /// The client shall send the user consent when the feature is supported.
                /// </summary>
                Auto = 0,

                /// <summary>
                /// Shall send at the initial user consent
                /// </summary>
                UserConsent = 1,

                // Name the remote control tool uses.
                ISCREEN = UserConsent
            }

            /// <summary>
            /// Represents the byte order of the screen images sent from the device.
            /// </summary>
            public enum ImageByteOrder { BottomUp = 0, TopDown = 1 };

            /// <summary>
            /// Represents the screen orientations supported by the device
            /// </summary>
            [Flags]
            public enum ScreenOrientations { Default = 0, Left = 1, Right = 2, Vertical = 4, Auto = 7, Manual = 8 }

            /// <summary>
            /// The streaming attribute informs if the device supports streaming
            /// </summary>
            /// <summary>
            /// Streaming control elements enumeration
            /// </summary>
            [XmlElement("streaming")]
            public Streaming streaming = new Streaming();
            /// <summary>
            /// The items list is created eagerly, so parsing only ever adds entries to it.
            /// </summary>
            public class Streaming
            {
                /// <summary>
                /// Items are written by member name, for example &lt;item&gt;PAUSE&lt;/item&gt;. A
                /// name the reader does not know makes deserialization fail instead of being
                /// skipped.
                /// </summary>
                public enum StreamingElementsEnum
                { START = 0, STOP, PAUSE, RESUME, JPEG, JPEGDELTA }

                /// <summary>
                /// This defaults to true, so streaming is treated as available unless the sender
                /// writes supported="false". The items list can still be empty.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported = true;

                /// <summary>
                /// Defines supported streaming functions: START, STOP, PAUSE, RESUME
                /// </summary>
                [XmlElement("item")]
                public List<StreamingElementsEnum> items = new List<StreamingElementsEnum>();
            }

            /// <summary>
            /// This element is created eagerly, so the keyboard list and layout settings are never
            /// null after parsing.
            /// </summary>
            [XmlElement("input-devices")]
            public InputDevices inputdevices = new InputDevices();

            /// <summary>
            /// The keyboards and keyboard-layouts children each fall back to their own defaults
            /// when missing.
            /// </summary>
            public class InputDevices
            {
                /// <summary>
                /// Enumerates the one or more available Input devices.
                /// </summary>
                [XmlElement("keyboards")]
                public Keyboards keyboards = new Keyboards();
                /// <summary>
                /// Each &lt;keyboard&gt; element is added to the list. An empty element gives an
                /// empty list, not null.
                /// </summary>
                public class Keyboards
                {
                    /// <summary>
                    /// Represents the collection of keyboards present in the unit
                    /// </summary>
                    [XmlElement("keyboard")]
                    public List<Keyboard> keyboard = new List<Keyboard>();
                    /// <summary>
                    /// The defaults name = "default" and id = -1 apply to any &lt;keyboard&gt;
                    /// element that leaves out those attributes.
                    /// </summary>
                    public class Keyboard
                    {
                        /// <summary>
                        /// Specifies the name of the Input device in the unit
                        /// </summary>
                        [XmlAttribute("name")]
                        public string name = "default";
                        /// <summary>
                        /// Specifies the id of the Input device in the unit
                        /// </summary>
                        [XmlAttribute("id")]
                        public int id = -1;
                    }
                }

                /// <summary>
                /// Keyboard layouts are reported as supported by default, so a document without
                /// this element still reads as supported.
                /// </summary>
                [XmlElement("keyboard-layouts")]
                public KeyboardLayouts keyboardLayouts = new KeyboardLayouts();
                /// <summary>
                /// The supported flag defaults to true.
                /// </summary>
                public class KeyboardLayouts
                {
                    /// <summary>
                    /// Defaults to true.
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported = true;
                }

            }

            /// <summary>
            /// The codecs attribute informs video codecs that are supported by both the device and the DM Client.
            /// </summary>
            /// <summary>
            /// Supported video codecs (JPEG, PNG and RemoteFx)
            /// </summary>
            [XmlElement("codecs")]
            public Codecs codecs = new Codecs();
            /// <summary>
            /// An empty list is the result when no &lt;codec&gt; elements are present.
            /// </summary>
            public class Codecs
            {
                /// <summary>
                /// Codec values are written as enum member names, not numbers, for example
                /// &lt;codec&gt;H264&lt;/codec&gt;. Renaming a member breaks documents that already
                /// use the old name. An unknown name makes deserialization throw. Appending new
                /// members keeps the existing numbers unchanged.
                /// </summary>
                public enum CodecElementsEnum
                { JPEG = 0, PNG, VP8, H264, RemoteFx, WEBP, GIF, WEBRTC,
                  // Names the remote control tool uses.
                  jpeg = JPEG, png = PNG, vp8 = VP8, h264 = H264, gif = GIF }

                /// <summary>
                /// Each codec is written as its own &lt;codec&gt; element under &lt;codecs&gt;.
                /// </summary>
                [XmlElement("codec")]
                public List<CodecElementsEnum> items = new List<CodecElementsEnum>();
            }

            /// <summary>
            /// The control type and parameter list fall back to Auto and an empty list when this
            /// element is missing.
            /// </summary>
            [XmlElement("codec-info")]
            public CodecInfo codecInfo = new CodecInfo();
            /// <summary>
            /// SelectedCodecControlType is a value type with no initializer, so an absent element
            /// leaves it at Auto (0).
            /// </summary>
            public class CodecInfo
            {
                /// <summary>
                /// Represents the type of the codecs selected 
                /// </summary>
                [XmlElement("selected-codec-control-type")]
                public CodecControlType SelectedCodecControlType { get; set; }

                /// <summary>
                /// Auto must stay 0, because that is the value used whenever the element is
                /// omitted.
                /// </summary>
                public enum CodecControlType { Auto = 0, Manual,
                    // Names the remote control tool and the agent use.
                    Dynamic = Auto, Normal = Auto, Preference = Auto, Static = Manual };
                /// <summary>
                /// Each CodecParameters entry becomes its own &lt;codec-parameters&gt; element
                /// directly under codec-info, with no wrapping element. The list only grows during
                /// parsing.
                /// </summary>
                [XmlElement("codec-parameters")]
                public List<CodecParameters> Items = new List<CodecParameters>();
            }

            /// <summary>
            /// Represents codec parameters for a series of codecs.
            /// Only available when codec control type is manual.
            /// </summary>
            [Serializable]
            public class CodecParameters
            {
                /// <summary>
                /// Represents the reference codec name
                /// </summary>
                [XmlAttribute("ref-codec-name")]
                public string RefCodecName { get; set; }
                /// <summary>
                /// A collection to hold the parameters of the codecs
                /// </summary>
                [XmlElement("codec-parameter")]
                public List<CodecParameter> Parameters { get; set; } = new List<CodecParameter>();

                /// <summary>
                /// Gets the dictionary of codec parameters
                /// </summary>
                [XmlIgnore]
                public Dictionary<string, string> ParametersDict => Parameters.ToDictionary(p => p.Name, p => p.Value);
            }

            /// <summary>
            /// Represents a codec parameter
            /// </summary>
            [Serializable]
            public class CodecParameter
            {
                /// <summary>
                /// Represents the name of the codec parmeter
                /// </summary>
                [XmlAttribute("name")]
                public string Name { get; set; }
                /// <summary>
                /// Represents the value of the codec parameter
                /// </summary>
                [XmlAttribute("value")]
                public string Value { get; set; }
            }

            /// <summary>
            /// Because both enum attributes are value types, a missing byte-order reads as BottomUp
            /// and a missing screen-orientations reads as Default.
            /// </summary>
            [XmlElement("image-support")]
            public ImageSupport imgSupport = new ImageSupport();
            /// <summary>
            /// Represents the capabilities related to images in remote control window
            /// </summary>
            public class ImageSupport
            {
                /// <summary>
                /// The resolution and resize defaults (supported = true, levels 6 and 7) are used
                /// whenever the element is missing.
                /// </summary>
                [XmlElement("resolution")]
                public ImageResolution resolution = new ImageResolution();
                /// <summary>
                /// Enables supports for resize features
                /// </summary>
                [XmlElement("resize")]
                public ImageResize resize = new ImageResize();
                /// <summary>
                /// Represents byte order of the images being transmitted from the device to the remote client
                /// </summary>
                [XmlAttribute("byte-order")]
                public ImageByteOrder byteOrder;
                /// <summary>
                /// Represents the default display orientation of the device screen
                /// </summary>
                [XmlAttribute("screen-orientations")]
                public ScreenOrientations orientations;
            }

            /// <summary>
            /// Represents the image resolution capability
            /// </summary>
            public class ImageResolution
            {
                /// <summary>
                /// Defaults to true with level 6, so a missing element still reports resolution
                /// support.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported = true;
                [XmlAttribute("level")]
                public int level = 6;
            }

            /// <summary>
            /// Represents the image resize capability
            /// </summary>
            public class ImageResize
            {
                /// <summary>
                /// Defaults to true with level 7. The level is a plain int with no range check
                /// here.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported = true;
                [XmlAttribute("level")]
                public int level = 7;
            }

            /// <summary>
            /// Unlike scroll and streaming, chat defaults to false, so it is off unless the sender
            /// writes supported="true".
            /// </summary>
            [XmlElement("chat")]
            public ChatSupport chatSupport = new ChatSupport();
            /// <summary>
            /// The chat attribute informs if chat is supported
            /// </summary>
            public class ChatSupport
            {
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
            }

            /// <summary>
            /// The whiteboard and its shapes and images all default to false. Each one needs its
            /// own supported="true".
            /// </summary>
            [XmlElement("whiteboard")]
            public WhiteBoard whiteboard = new WhiteBoard();

            /// <summary>
            /// Represents the whiteboard capability
            /// </summary>
            public class WhiteBoard
            {
                /// <summary>
                /// This flag is independent of the nested shapes and images flags. Nothing here
                /// keeps them consistent with each other.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;

                /// <summary>
                /// Represents the shapes supported in the whiteboard
                /// </summary>
                [XmlElement("shapes")]
                public Shapes shapes = new Shapes();
                /// <summary>
                /// Shapes default to unsupported with no items.
                /// </summary>
                public class Shapes
                {
                    /// <summary>
                    /// The items list may hold entries even when supported is false. Nothing here
                    /// enforces that they agree.
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported;

                    /// <summary>
                    /// The trailing comma is allowed and does not add a member. Items are written
                    /// by name.
                    /// </summary>
                    public enum DrawingItems
                    { Oval = 0, Circle, Arc, Point, Line, Rectangle, FreeHand, DrawnImage, DrawText, DrawPolygon,
                      // Names the remote control tool uses.
                      DrawLine = Line, DrawRectangle = Rectangle, DrawArc = Arc }

                    /// <summary>
                    /// Represents the shapes supported in the whiteboard
                    /// </summary>
                    [XmlElement("item")]
                    public List<DrawingItems> items = new List<DrawingItems>();
                }

                /// <summary>
                /// Represents the images associated with the whiteboard
                /// </summary>
                [XmlElement("images")]
                public Images images = new Images();
                /// <summary>
                /// Images default to unsupported with no items.
                /// </summary>
                public class Images
                {
                    /// <summary>
                    /// Defaults to false even when items are present.
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported;

                    /// <summary>
                    /// Represents the drawable images on the whiteboard
                    /// </summary>
                    [XmlElement("item")]
                    public List<ImageItems> items = new List<ImageItems>();
                    /// <summary>
                    /// None is 0, but it is still written out as an item if it is put in the list.
                    /// </summary>
                    public enum ImageItems { None = 0, Arrow, Png }
                }
            }

            /// <summary>
            /// Defaults to false, so uninstall is off when the element is missing.
            /// </summary>
            [XmlElement("uninstall")]
            public EnableUninstall uninstall = new EnableUninstall();
            /// <summary>
            /// Describes the support related to uninstalling the sevice
            /// </summary>
            public class EnableUninstall
            {
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
            }

            /// <summary>
            /// Every touch flag defaults to false. The sub-flags are read on their own, whatever
            /// value supported has.
            /// </summary>
            [XmlElement("touch")]
            public Touch touch = new Touch();
            /// <summary>
            /// Represents the touch capabilities of the device
            /// </summary>
            public class Touch
            {
                /// <summary>
                /// The sub-flags below are read independently of this one.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("double-tap")]
                public bool doubleTap;
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("press-and-hold")]
                public bool pressAndHold;
                /// <summary>
                /// The XML name is "drag-and-drop" even though the field is named
                /// dragAndDropSupported.
                /// </summary>
                [XmlAttribute("drag-and-drop")]
                public bool dragAndDropSupported;
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("gesture")]
                public bool gesture;
            }

            /// <summary>
            /// Scroll defaults to true, so a document without this element still reports scrolling.
            /// </summary>
            [XmlElement("scroll")]
            public Scroll scroll = new Scroll();

            /// <summary>
            /// Represents the scroll capability of the device
            /// </summary>
            public class Scroll
            {
                /// <summary>
                /// Defaults to true.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported = true;
            }

            /// <summary>
            /// Defaults to false. rightClick is read on its own, separate from supported.
            /// </summary>
            [XmlElement("mouse")]
            public Mouse mouse = new Mouse();

            /// <summary>
            /// Represents the mouse capabilities of the device
            /// </summary>
            public class Mouse
            {
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("right-click")]
                public bool rightClick;
            }

            /// <summary>
            /// The ascii and unicode flags both default to false when their attributes are missing.
            /// </summary>
            [XmlElement("keys")]
            public Keys keys = new Keys();

            /// <summary>
            /// The three key enums are nested in Keys. The lists below hold them as named items.
            /// </summary>
            public class Keys
            {
                /// <summary>
                /// Represents ASCII encoding support for text entry
                /// </summary>
                [XmlAttribute("ascii")]
                public bool asciiSupported;
                /// <summary>
                /// Represents Unicode support for text entry
                /// </summary>
                [XmlAttribute("unicode")]
                public bool unicodeSupported;

                /// <summary>
                /// The encoding is a plain int with no range check, and a missing attribute reads
                /// as 0.
                /// </summary>
                [XmlElement("key-mapping")]
                public KeyMapping keymapping = new KeyMapping();
                /// <summary>
                /// Represents the key mapping setting
                /// </summary>
                public class KeyMapping
                {
                    /// <summary>
                    /// Represents the key mapping support
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported;
                    /// <summary>
                    /// Represents the key encoding support
                    /// </summary>
                    [XmlAttribute("encoding")]
                    public int encoding;
                }

                /// <summary>
                /// CtrlKeysEnum and NavKeysEnum both have a BACK member. They are separate types,
                /// so in XML each one is read against the enum of its own list.
                /// </summary>
                public enum CtrlKeysEnum { ENTER = 0, BACK, TAB, ESC, ctrlF5, ctrlAltDel, altTab, altF4 }
                /// <summary>
                /// Member names are what appears in the &lt;item&gt; elements, so renaming LSK or
                /// RSK breaks existing documents.
                /// </summary>
                public enum NavKeysEnum { LSK = 0, RSK, UP, DOWN, LEFT, RIGHT, CENTER, HOME, BACK, keyEnd, keyEsc, KeyDel,
                    // Names the remote control tool uses.
                    keyHome = HOME, keyLeft = LEFT, KeyRight = RIGHT, KeyDown = DOWN, KeyUp = UP, keyBackspace = BACK }
                /// <summary>
                /// Shortcut keys are written by name, for example &lt;item&gt;SHIFT&lt;/item&gt;.
                /// </summary>
                public enum ShortCutKeysEnum { CTRL = 0, ALT, SHIFT }

                /// <summary>
                /// Represents the control keys on the virtual keyboard
                /// </summary>
                [XmlElement("control-keys")]
                public ControlKeys ctrlKeys = new ControlKeys();
                /// <summary>
                /// The supported flag and the items list are read independently.
                /// </summary>
                public class ControlKeys
                {
                    /// <summary>
                    /// Defaults to false.
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported;
                    /// <summary>
                    /// Duplicate items are kept as they are. Nothing here removes repeated entries.
                    /// </summary>
                    [XmlElement("item")]
                    public List<CtrlKeysEnum> items = new List<CtrlKeysEnum>();
                }

                /// <summary>
                /// Represents the shortcut keys on the virtual keyboard
                /// </summary>
                [XmlElement("shortcut-keys")]
                public ShortcutKeys shortcutKeys = new ShortcutKeys();
                /// <summary>
                /// The supported flag and the items list are read independently.
                /// </summary>
                public class ShortcutKeys
                {
                    /// <summary>
                    /// Defaults to false.
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported;
                    /// <summary>
                    /// Items are written by name, for example &lt;item&gt;CTRL&lt;/item&gt;.
                    /// </summary>
                    [XmlElement("item")]
                    public List<ShortCutKeysEnum> items = new List<ShortCutKeysEnum>();
                }

                /// <summary>
                /// Represents the navigation buttons on the virtual keyboard
                /// </summary>
                [XmlElement("navigation-keys")]
                public NavigationKeys navigationKeys = new NavigationKeys();
                /// <summary>
                /// The press-and-hold flag is kept separate from the touch press-and-hold flag.
                /// </summary>
                public class NavigationKeys
                {
                    /// <summary>
                    /// Defaults to false.
                    /// </summary>
                    [XmlAttribute("supported")]
                    public bool supported;
                    /// <summary>
                    /// Defaults to false.
                    /// </summary>
                    [XmlAttribute("press-and-hold")]
                    public bool pressAndHold;
                    /// <summary>
                    /// Items are written by name, for example &lt;item&gt;HOME&lt;/item&gt;.
                    /// </summary>
                    [XmlElement("item")]
                    public List<NavKeysEnum> items = new List<NavKeysEnum>();
                }
            }

            /// <summary>
            /// Defaults to false, with an empty item list.
            /// </summary>
            [XmlElement("device-extension")]
            public DeviceExtension deviceExtension = new DeviceExtension();
            /// <summary>
            /// Represents various extension that a device supports
            /// Eg: Device Information, Application List, Process List etc
            /// </summary>
            public class DeviceExtension
            {
                /// <summary>
                /// Defaults to false.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;

                /// <summary>
                /// Extension items are written by member name, for example
                /// &lt;item&gt;PROC_LIST&lt;/item&gt;. Renaming or removing a member breaks parsing
                /// of documents that use it.
                /// </summary>
                public enum DeviceExtensionEnum
                { DEVINFO = 0, APPLIST, PROC_LIST, SERVICE_BOOK, SHORTCUTS, SERVICE_LIST, Camera }

                /// <summary>
                /// Represents the device extensions
                /// </summary>
                [XmlElement("item")]
                public List<DeviceExtensionEnum> items = new List<DeviceExtensionEnum>();
            }

            /// <summary>
            /// Defaults to false when the element is missing.
            /// </summary>
            [XmlElement("multi-display")]
            public MultiDisplaySupport multidisplay = new MultiDisplaySupport();
            /// <summary>
            /// Capability class for multi-screen support
            /// </summary>
            [Serializable]
            public class MultiDisplaySupport
            {
                /// <summary>
                /// Represents the support for multiple displays
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
            }

            /// <summary>
            /// Represents the capability and the user consent mode
            /// </summary>
            [Serializable]
            public class Recording
            {
                /// <summary>
                /// Represents the consent mode from the User
                /// </summary>
                [XmlAttribute("auth-mode")]
                public ConsentMode mode;
            }

            /// <summary>
            /// A missing "auth-mode" attribute leaves the mode at Auto (0), so recording consent
            /// falls back to Auto rather than UserConsent.
            /// </summary>
            [XmlElement("remote-record")]
            public Recording recording = new Recording();

            /// <summary>
            /// Represents the snapshot capability with consent handling
            /// </summary>
            [Serializable]
            public class Snapshot
            {
                /// <summary>
                /// Data member represention of user consent
                /// </summary>
                [XmlAttribute("auth-mode")]
                public ConsentMode mode;
            }

            /// <summary>
            /// Just as with recording, a missing "auth-mode" reads as Auto.
            /// </summary>
            [XmlElement("remote-snapshot")]
            public Snapshot snapshot = new Snapshot();

            /// <summary>
            /// Represents the remote clipboard capability
            /// </summary>
            [XmlElement("clipboard")]
            public Clipboard clipboard = new Clipboard();
            public class Clipboard
            {
                /// <summary>
                /// Represents the support for remote clipboard
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;

                /// <summary>
                /// Represents the clipboard items
                /// </summary>
                public enum ClipboardFormat : byte 
                { None = 0, Text, Html,
                  // Names the remote control tool uses.
                  UnicodeText = Text, PLAINTEXT = Text, HTML = Html }
                /// <summary>
                /// Each format is written as its own &lt;items&gt; element, for example
                /// &lt;items&gt;Text&lt;/items&gt;, not as a single list container. The enum's byte
                /// base type does not change this; names are still written, not numbers.
                /// </summary>
                [XmlElement("items")]
                public List<ClipboardFormat> items = new List<ClipboardFormat>();
            }

            /// <summary>
            /// Represents the screen preview capability element in the capabilities
            /// </summary>
            [XmlElement("screenPreview")]
            public ScreenPreview screenPreview = new ScreenPreview();
            /// <summary>
            /// The element name is camelCase ("screenPreview"), unlike the hyphenated names used
            /// elsewhere, and readers must match it exactly. A missing element keeps image/jpeg, a
            /// width of 200 and 1 fps.
            /// </summary>
            public class ScreenPreview
            {
                /// <summary>
                /// Represents the capability of the device to support screen preview
                /// </summary>
                [XmlAttribute("supported")]
                public bool Supported;
                /// <summary>
                /// Represents the format of the image
                /// </summary>
                [XmlAttribute("format")]
                public string Format = "image/jpeg";
                /// <summary>
                /// Represents the default thumbnail width of the screen preview image
                /// </summary>
                [XmlAttribute("defaultThumbnailWidth")]
                public int DefaultThumbnailWidth = 200;
                /// <summary>
                /// Represents the default frame rate for the Screen Preview.
                /// </summary>
                [XmlAttribute("defaultFps")]
                public double DefaultFps = 1;
            }

            /// <summary>
            /// The level attribute is an int, not QualityLevel, so values outside 0 to 3 are
            /// accepted as they are. It defaults to 0, which equals QualityLevel.Auto.
            /// </summary>
            [XmlElement("experience-controller")]
            public ExperienceController experienceController = new ExperienceController();
            /// <summary>
            /// Indicates if the device supports displaying preferences based on network conditions.
            /// </summary>
            public class ExperienceController
            {
                /// <summary>
                /// Represents the support for the experience controller
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported; 

                /// <summary>
                /// Data member to store one of the experince controller quality levels.
                /// </summary>
                [XmlAttribute("level")]
                public int level;

                /// <summary>
                /// Indicates quality level to be used in the experience controller.
                /// </summary>
                public enum QualityLevel 
                { 
                    /// <summary>
                    /// Represents the auto quality level. Remoting clients are expected to maintain their preferences automatically.
                    /// </summary>
                    Auto = 0,

                    /// <summary>
                    /// Represents the balanced quality level.
                    /// </summary>
                    Balanced = 1,

                    /// <summary>
                    /// Represents the speed quality level.
                    /// </summary>
                    Speed = 2, 

                    /// <summary>
                    /// Represents the custom quality level. The quality level attribute needs to be to zero if custom quality level is set.
                    /// </summary>
                    Custom = 3,

                    // Names the remote control tool uses: its fixed high-quality preset and the one
                    // that follows the current encoder options.
                    Quality = Auto,

                    Adaptive = Custom
                }
            }

            /// <summary>
            /// Represents the optimize streaming support for the agent present in the devices.
            /// </summary>
            [XmlElement("optimize-streaming")]
            public OptimizeStreaming optimizeStreaming = new OptimizeStreaming();
            /// <summary>
            /// Defaults to false.
            /// </summary>
            public class OptimizeStreaming
            {
                /// <summary>
                /// Represents the support for the optimize streaming
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
            }

            /// <summary>
            /// Represents the support for the display settings and the available 
            /// modifiable properties. Access will not be available to a query when 
            /// there is no "enable" supported in the service.
            /// </summary>
            [XmlElement("display-settings")]
            public DisplaySettings displaySettings = new DisplaySettings();

            /// <summary>
            /// All four flags default to false. The three sub-flags are read on their own, separate
            /// from supported.
            /// </summary>
            public class DisplaySettings
            {
                /// <summary>
                /// Represents the support for display settings
                /// False denotes the feature not available in the unit while TRUE indicates its existencce.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;

                /// <summary>
                /// Data member to store the capability of background animation modification
                /// </summary>
                [XmlAttribute("system-animation")]
                public bool SystemAnimation;

                /// <summary>
                /// Data member to store the capability of modification in the window content
                /// </summary>
                [XmlAttribute("window-content")]
                public bool WindowContent;

                /// <summary>
                /// Data member to store the support of changing desktop background image
                /// </summary>
                [XmlAttribute("wallpaper")]
                public bool Wallpaper;
            }

            /// <summary>
            /// Defaults to false.
            /// </summary>
            [XmlElement("curtain-mode")]
            public CurtainModeSupport curtainMode = new CurtainModeSupport();

            /// <summary>
            /// Represents the curtain mode support available in the agent running in the device.
            /// </summary>
            [Serializable]
            public class CurtainModeSupport
            {
                /// <summary>
                /// Data member storing the support of curtain mode feature in the device.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
            }

            /// <summary>
            /// Defaults to false.
            /// </summary>
            [XmlElement("advanced-keyboard")]
            public AdvancedKeyboardSupport advancedKeyboard = new AdvancedKeyboardSupport();

            /// <summary>
            /// Represents the advanced keobard support and the available sub-features for the remote control session.
            /// </summary>
            [Serializable]
            public class AdvancedKeyboardSupport
            {
                /// <summary>
                /// Boolean flag indicating the support of advanced keyboard in the device for remote control session.
                /// </summary>
                [XmlAttribute("supported")]
                public bool supported;
            }
        }

        /// <summary>
        /// Parsing is handed entirely to Xml.Deserialize. Every default described above applies to
        /// whatever that call leaves unset.
        /// </summary>
        public static FeatureCapability Parse(string xmlStr) { return Xml.Deserialize<FeatureCapability>(xmlStr); }
    }
}
