/*
 * Wraps a device's feature capabilities, received either as an old-format FeatureCapabilityStruct
 * or a new-format FeatureCapability, behind one set of format-independent properties. Each
 * constructor stores the one object it is given and turns its format into an internal version
 * number (1 for the old format, 2 to 5 for the new one). Every property passes that number through
 * VersionRangeCheck to choose which object to read. Old-format values are translated into the new
 * format's enums, and features the old format does not describe get fixed answers. Implicit
 * operators wrap either format into this class and unwrap it again.
 */
using System;
using System.Collections.Generic;


// This class wraps the device feature capabilities, received either in the old
// format (FeatureCapabilityStruct) or in the new format (FeatureCapability).

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    // The operator overloads convert the received capability data
    // to this class and back.
    public class FeatureCapabilityModel
    {
        /// <summary>
        /// Version code set once by a constructor: 1 means only _fc1 is set, 2 to 5 mean only _fc2
        /// is set. The other backing object stays null, so every read must go through the version
        /// dispatch.
        /// </summary>
        private int _version;
        // device information in formt 1
        private FeatureCapabilityStruct _fc1 { get; set; }
        // device information in format 2
        private FeatureCapability _fc2 { get; set; }

        /// <summary>
        /// Caller-held state that starts at 2; nothing in this class reads it or checks it against
        /// ImageResolutionLevel.
        /// </summary>
        public int CurrentResolutionLevel { get; set; } = 2;

        /// <summary>
        /// Reads fc2.Version at once, so a null argument throws here; the implicit operator below
        /// returns null before ever reaching this constructor.
        /// </summary>
        public FeatureCapabilityModel(FeatureCapability fc2)
        {
            _fc2 = fc2;
            // Uses exact string equality, so "1.2" gives 3, "1.3" gives 4 and "1.4" gives 5, while
            // any other value, including "1.1", null or " 1.2", gives 2.
            if (_fc2.Version == "1.2") _version = 3;
            else if (_fc2.Version == "1.3") _version = 4;
            else if (_fc2.Version == "1.4") _version = 5;
            else _version = 2;
        }

        public FeatureCapabilityModel(FeatureCapabilityStruct fc1)
        {
            // Version 1 marks the old format; _fc2 is left null and is only read when the version
            // is 2 or more.
            _version = 1;
            _fc1 = fc1;
        }

        /// <summary>
        /// Internal version code (1 to 5), not the capability format's own version string;
        /// FCVersion gives the string form.
        /// </summary>
        public int Version
        {
            get
            {
                return _version;
            }
        }

        public string FCVersion
        {
            get
            {
                // Turns the code back into a version string, so 3 gives "1.2". Because the
                // constructor maps every unrecognised string to 2, this returns "1.1" for such
                // devices whatever string they actually sent.
                switch (_version)
                {
                    case 1:

                        return "1";

                    case 2:

                        return "1.1";

                    case 3:

                        return "1.2";

                    case 4:
                        return "1.3";

                    case 5:
                        return "1.4";

                    default:

                        // Reached only for a code outside 1 to 5, and the constructors never store
                        // such a value.
                        throw new NotSupportedException("Version");

                }
            }
        }

        public bool ChatSupported
        {
            get
            {
                // VersionRangeCheck maps code 1 to branch 0, which reads _fc1, and codes 2 to 5 to
                // branch 1, which reads _fc2; each property below repeats this pattern. As written
                // it returns only 0 or 1, so the default throw is reached only if an override of
                // the virtual method returns some other value.
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        return _fc1.Chat.Supported;

                    case 1:

                        return _fc2.rc.chatSupport.supported;

                    default:

                        throw new NotSupportedException("ChatSupported");

                }
            }
        }

        public bool WhiteBoardSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        return _fc1.WhiteBoard.Supported;

                    case 1:

                        return _fc2.rc.whiteboard.supported;

                    default:

                        throw new NotSupportedException("WhiteBoardSupported");

                }
            }
        }

        public string OSName
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format keeps the platform as a list, and only its first entry is
                        // taken as the OS name.
                        return _fc1.DeviceInfo.Platform.List[0];

                    case 1:

                        return _fc2.device.os.Name;

                    default:

                        throw new NotSupportedException("OSName");

                }
            }
        }

        public string OSVersion
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Only the first entry of the old format's build list is used as the OS
                        // version.
                        return _fc1.DeviceInfo.OS.Build.List[0];

                    case 1:

                        return _fc2.device.os.Version;
                    default:

                        throw new NotSupportedException("OSVersion");
                }
            }
        }

        public FeatureCapability.RC.ScreenOrientations ScreenOrientations
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Translates the old rotation value into the new orientation enum so
                        // callers handle a single type.
                        switch (_fc1.Img.RotationSupport)
                        {
                            case FeatureCapabilityStruct.DeviceImage.Rotation.Left:

                                return FeatureCapability.RC.ScreenOrientations.Left;

                            case FeatureCapabilityStruct.DeviceImage.Rotation.Right:

                                return FeatureCapability.RC.ScreenOrientations.Right;

                            case FeatureCapabilityStruct.DeviceImage.Rotation.Rotate180:

                                // A 180-degree rotation in the old format is reported as the new
                                // format's Vertical orientation.
                                return FeatureCapability.RC.ScreenOrientations.Vertical;

                            // None, and any rotation value not listed above, falls through to
                            // Default.
                            case FeatureCapabilityStruct.DeviceImage.Rotation.None:

                            default:

                                return FeatureCapability.RC.ScreenOrientations.Default;

                        }

                    case 1:

                        return _fc2.rc.imgSupport.orientations;

                    default:

                        throw new NotSupportedException("ScreenOrientations");

                }
            }
        }

        public int ScreenWidth
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:
                        // Both formats carry the screen size as plain integers, which are returned
                        // unchanged.
                        return _fc1.Img.Width;
                    case 1:
                        return _fc2.device.ScreenWidth;
                    default:

                        throw new NotSupportedException("ScreenWidth");

                }
            }
        }

        public int ScreenHeight
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:
                        return _fc1.Img.Height;
                    case 1:
                        return _fc2.device.ScreenHeight;
                    default:

                        throw new NotSupportedException("ScreenHeight");

                }
            }
        }

        public FeatureCapability.RC.ImageByteOrder ImageByteOrder
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:
                        // The old format stores only a bottom-up flag; false maps to TopDown and
                        // every other value maps to BottomUp.
                        if (_fc1.Img.BottomUp == false) return FeatureCapability.RC.ImageByteOrder.TopDown;
                        else return FeatureCapability.RC.ImageByteOrder.BottomUp;
                    case 1:
                        return _fc2.rc.imgSupport.byteOrder;
                    default:

                        throw new NotSupportedException("ImageByteOrder");
                }
            }
        }

        /// <summary>
        /// A method rather than a property, but it dispatches the same way: the old resize flag or
        /// the new resize support flag.
        /// </summary>
        public bool IsImageResizeSupported()
        {

            switch (VersionRangeCheck(_version))
            {
                case 0:

                    return _fc1.Img.Resize.Supported;

                case 1:

                    return _fc2.rc.imgSupport.resize.supported;

                default:

                    throw new NotSupportedException("IsImageResizeSupported");

            }
        }

        public int ImageResizeLevel
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format names this value MaxLevel while the new one names it
                        // level; both are returned as the highest resize level.
                        return _fc1.Img.Resize.MaxLevel;

                    case 1:

                        return _fc2.rc.imgSupport.resize.level;

                    default:

                        throw new NotSupportedException("ImageResizeLevel");
                }
            }
        }

        /// <summary>
        /// Caller-held state with no initial value, so it starts at 0; this class never reads it.
        /// </summary>
        public int CurrentImageResizeLevel { get; set; }

        public bool IsImageResolutionSupported()
        {
            switch (VersionRangeCheck(_version))
            {
                case 0:

                    return _fc1.Img.Resolution.Supported;

                case 1:

                    return _fc2.rc.imgSupport.resolution.supported;

                default:

                    throw new NotSupportedException("IsImageResolutionSupported");
            }
        }

        public int ImageResolutionLevel
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        return _fc1.Img.Resolution.MaxLevel;

                    case 1:

                        return _fc2.rc.imgSupport.resolution.level;

                    default:

                        throw new NotSupportedException("ImageResolutionLevel");

                }
            }
        }

        public bool UnicodeSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format has no Unicode flag, so old-format devices always report
                        // no Unicode support.
                        return false;

                    case 1:

                        return _fc2.rc.keys.unicodeSupported;

                    default:

                        throw new NotSupportedException("UnicodeSupported");

                }
            }
        }

        public bool AsciiSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format's PrintableASCII flag stands in for ASCII key support.
                        return _fc1.Keys.PrintableASCII;

                    case 1:

                        return _fc2.rc.keys.asciiSupported;

                    default:

                        throw new NotSupportedException("AsciiSupported");

                }
            }
        }

        public bool IsCtrlKeysSupported()
        {
            switch (VersionRangeCheck(_version))
            {
                case 0:

                    return _fc1.Keys.CtrlKeys.Supported;

                case 1:

                    return _fc2.rc.keys.ctrlKeys.supported;

                default:

                    throw new NotSupportedException("IsCtrlKeysSupported");

            }
        }

        /// <summary>
        /// An iterator: the version switch, the reads of the backing object and any exception run
        /// only when enumeration starts, not when the property is read.
        /// </summary>
        public IEnumerable<FeatureCapability.RC.Keys.CtrlKeysEnum> CtrlKeys
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Each old virtual key is mapped to its new control-key value; keys with
                        // no matching case are skipped without a trace.
                        foreach (VirtualKey x in _fc1.Keys.CtrlKeys.List)
                        {
                            switch (x)
                            {
                                case VirtualKey.VK_Ctrl_Back:

                                    yield return FeatureCapability.RC.Keys.CtrlKeysEnum.BACK;
                                    break;

                                case VirtualKey.VK_Ctrl_Enter:

                                    yield return FeatureCapability.RC.Keys.CtrlKeysEnum.ENTER;
                                    break;

                                case VirtualKey.VK_Ctrl_Esc:

                                    yield return FeatureCapability.RC.Keys.CtrlKeysEnum.ESC;
                                    break;

                                case VirtualKey.VK_Ctrl_Tab:

                                    yield return FeatureCapability.RC.Keys.CtrlKeysEnum.TAB;
                                    break;

                            }
                        }

                        // Leaving the switch ends the iterator, so enumeration finishes after the
                        // last mapped key.
                        break;

                    case 1:

                        // New-format items already have the target enum type and pass through
                        // unchanged and in order.
                        foreach (FeatureCapability.RC.Keys.CtrlKeysEnum x in _fc2.rc.keys.ctrlKeys.items)
                        {
                            yield return x;
                        }

                        break;

                    default:

                        throw new NotSupportedException("CtrlKeys");

                }
            }
        }

        public bool IsNavigationKeysSupported()
        {
            switch (VersionRangeCheck(_version))
            {
                case 0:

                    return _fc1.Keys.NavKeys.Supported;

                case 1:

                    return _fc2.rc.keys.navigationKeys.supported;

                default:

                    throw new NotSupportedException("IsNavigationKeysSupported");


            }
        }

        public IEnumerable<FeatureCapability.RC.Keys.NavKeysEnum> NavigationKeys
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Translates the old navigation key list into the new enum; for example
                        // VK_Nav_Center yields CENTER, and unlisted keys are dropped.
                        foreach (VirtualKey x in _fc1.Keys.NavKeys.List)
                        {
                            switch (x)
                            {
                                case VirtualKey.VK_Nav_LSK:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.LSK;
                                    break;

                                case VirtualKey.VK_Nav_RSK:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.RSK;
                                    break;

                                case VirtualKey.VK_Nav_Up:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.UP;
                                    break;

                                case VirtualKey.VK_Nav_Down:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.DOWN;
                                    break;

                                case VirtualKey.VK_Nav_Left:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.LEFT;
                                    break;

                                case VirtualKey.VK_Nav_Right:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.RIGHT;
                                    break;

                                case VirtualKey.VK_Nav_Center:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.CENTER;
                                    break;

                                case VirtualKey.VK_Nav_Home:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.HOME;
                                    break;

                                case VirtualKey.VK_Nav_Back:

                                    yield return FeatureCapability.RC.Keys.NavKeysEnum.BACK;
                                    break;

                            }
                        }

                        break;

                    case 1:

                        foreach (FeatureCapability.RC.Keys.NavKeysEnum x in _fc2.rc.keys.navigationKeys.items)
                        {
                            yield return x;
                        }

                        break;

                    default:

                        throw new NotSupportedException("NavigationKeys");

                }
            }
        }

        public bool IsShortCutKeysSupported()
        {
            switch (VersionRangeCheck(_version))
            {
                case 0:

                    // The old format has no shortcut-key flag, so this reports support
                    // unconditionally for old-format devices.
                    return true;

                case 1:

                    return _fc2.rc.keys.shortcutKeys.supported;

                default:

                    throw new NotSupportedException("ShortCutKeys");

            }
        }

        public IEnumerable<FeatureCapability.RC.Keys.ShortCutKeysEnum> ShortCutKeys
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format has no separate shortcut list; shortcuts are taken from
                        // the control-key list by picking out the Alt, Ctrl and Shift entries. The
                        // same list therefore feeds both CtrlKeys and ShortCutKeys, each keeping
                        // only the keys it recognises.
                        foreach (VirtualKey x in _fc1.Keys.CtrlKeys.List)
                        {
                            switch (x)
                            {
                                case VirtualKey.VK_Alt:

                                    yield return FeatureCapability.RC.Keys.ShortCutKeysEnum.ALT;
                                    break;

                                case VirtualKey.VK_Ctrl:

                                    yield return FeatureCapability.RC.Keys.ShortCutKeysEnum.CTRL;
                                    break;

                                case VirtualKey.VK_Shift:

                                    yield return FeatureCapability.RC.Keys.ShortCutKeysEnum.SHIFT;
                                    break;

                            }
                        }
                        
                        break;

                    case 1:

                        foreach (FeatureCapability.RC.Keys.ShortCutKeysEnum x in _fc2.rc.keys.shortcutKeys.items)
                        {
                            yield return x;
                        }

                        break;

                    default:

                        throw new NotSupportedException("ShortCutKeys");

                }
            }
        }

        public bool DoubleTapSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Double tap is not described by the old format, so it is reported as
                        // unsupported.
                        return false;

                    case 1:

                        return _fc2.rc.touch.doubleTap;

                    default:

                        throw new NotSupportedException("DoubleTapSupported");

                }
            }
        }

        public bool TapSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format keeps its tap flag in the key section rather than in a
                        // touch section.
                        return _fc1.Keys.TapSupported;

                    case 1:

                        return _fc2.rc.touch.supported;

                    default:

                        throw new NotSupportedException("TapSupported");

                }
            }
        }

        /// <summary>
        /// Reads exactly the same flags as TapSupported in both formats, so the two properties
        /// always agree.
        /// </summary>
        public bool DragAndDropSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        return _fc1.Keys.TapSupported;

                    case 1:

                        return _fc2.rc.touch.supported;

                    default:

                        throw new NotSupportedException("TapSupported");

                }
            }
        }

        public bool GestureSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Gestures are not described by the old format and are reported as
                        // unsupported.
                        return false;

                    case 1:

                        return _fc2.rc.touch.gesture;

                    default:

                        throw new NotSupportedException("GestureSupported");

                }
            }
        }

        public bool PressAndHoldSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Press-and-hold is not described by the old format and is reported as
                        // unsupported.
                        return false;

                    case 1:

                        return _fc2.rc.touch.pressAndHold;

                    default:

                        throw new NotSupportedException("PressAndHoldSupported");

                }
            }
        }

        public bool MouseMoveSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format's mouse movement flag stands for general mouse support,
                        // matching the new format's supported flag.
                        return _fc1.Mouse.Movement;

                    case 1:

                        return _fc2.rc.mouse.supported;

                    default:

                        throw new NotSupportedException("MouseMoveSupported");

                }
            }
        }

        public bool MouseRightClickSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // The old format has no right-click flag, so old-format devices always
                        // report right-click support.
                        return true;

                    case 1:

                        return _fc2.rc.mouse.rightClick;

                    default:

                        throw new NotSupportedException("MouseRightClickSupported");

                }
            }
        }

        public bool DisplayStreamingSupported
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Display streaming support comes from the old format's RC section, whose
                        // list also feeds StreamingElements.
                        return _fc1.RC.Supported;

                    case 1:

                        return _fc2.rc.streaming.supported;

                    default:

                        throw new NotSupportedException("DisplayStreamingSupported");

                }
            }
        }

        public IEnumerable<FeatureCapability.RC.Streaming.StreamingElementsEnum> StreamingElements
        {
            get
            {
                switch (VersionRangeCheck(_version))
                {
                    case 0:

                        // Old-format streaming elements are strings and are compared after
                        // upper-casing, so "Pause" and "pause" both yield PAUSE; strings that
                        // match no case are skipped.
                        foreach (string x in _fc1.RC.List)
                        {
                            switch (x.ToUpper())
                            {
                                case "START":

                                    yield return FeatureCapability.RC.Streaming.StreamingElementsEnum.START;
                                    break;

                                case "STOP":

                                    yield return FeatureCapability.RC.Streaming.StreamingElementsEnum.STOP;
                                    break;

                                case "PAUSE":

                                    yield return FeatureCapability.RC.Streaming.StreamingElementsEnum.PAUSE;
                                    break;

                                case "RESUME":

                                    yield return FeatureCapability.RC.Streaming.StreamingElementsEnum.RESUME;
                                    break;

                            }
                        }

                        break;

                    case 1:

                        // New-format streaming items are already enum values and are yielded as
                        // they are.
                        foreach (FeatureCapability.RC.Streaming.StreamingElementsEnum x in _fc2.rc.streaming.items)
                        {
                            yield return x;
                        }

                        break;

                    default:

                        throw new NotSupportedException("StreamingElements");
                }
            }
        }

        /// <summary>
        /// True only for the old format, which is the only format here read through its DeviceInfo
        /// section.
        /// </summary>
        public bool IsDeviceInfoSupported()
        {
            return _version == 1;
        }

        public bool IsDeviceExtensionSupported()
        {
            // Taken together with the next line this is true for every code of 2 or more, meaning
            // any new-format device, and false for the old format.
            if(_version == 2) return true;
            if(_version >= 3) return true;

            return false;
        }

        /// <summary>
        /// Needs a new-format device whose extension list is non-null and contains the given type.
        /// For example, a version 4 device whose list holds only one other extension returns false.
        /// The DeviceExtensions getter is evaluated twice here and gives the same list each time.
        /// </summary>
        public bool IsDeviceExtensionSupported(FeatureCapability.RC.DeviceExtension.DeviceExtensionEnum type)
        {
            if(_version == 2 || _version >= 3)
            {
                if( DeviceExtensions != null &&  DeviceExtensions.Contains(type))
                    return true;
            }
                

            return false;
        }

        // null will be returned for FeatureCapability version 1
        public List<FeatureCapability.RC.DeviceExtension.DeviceExtensionEnum> DeviceExtensions
        {
            get
            {
                    // For code 2 or more the device's own extension list is returned directly, not
                    // a copy, so changes made by a caller alter the wrapped FeatureCapability.
                    if (_version == 2 || _version >= 3)
                    {
                        return _fc2.rc.deviceExtension.items; // returns the list of supported class
                    }
                    else
                        return null;
               
            }
        }

        // returns the array of available whiteboard images
        public List<FeatureCapability.RC.WhiteBoard.Images.ImageItems> WhiteBoard_ImageList
        {
            get
            {
                // Whiteboard images exist only in the new format; old-format devices get null
                // rather than an empty list.
                if (_version > 1) return _fc2.rc.whiteboard.images.items;
                else
                    return null;
            }
        }

        // returns the array of whiteboard shapes
        public List<FeatureCapability.RC.WhiteBoard.Shapes.DrawingItems> WhiteBoard_DrawingItems
        {
            get
            {
                // Like the image list, shapes come only from the new format and the old format
                // gives null.
                if (_version > 1) return _fc2.rc.whiteboard.shapes.items;
                else
                    return null;
            }
        }




        // provide operator overloads to convert feature capabilities to and from this class.

        public static implicit operator FeatureCapabilityModel(FeatureCapabilityStruct fc1)
        {
            // A null input gives a null model instead of reaching the constructor.
            if (fc1 == null) return null;

            return new FeatureCapabilityModel(fc1);
        }

        /// <summary>
        /// Unwrapping returns the stored old-format object, which is null when the model was built
        /// from a new-format FeatureCapability.
        /// </summary>
        public static implicit operator FeatureCapabilityStruct(FeatureCapabilityModel item)
        {
            if (item == null) return null;

            else
                return item._fc1;
        }

        public static implicit operator FeatureCapabilityModel(FeatureCapability fc2)
        {
            // A null input gives null; otherwise the constructor works out the version code from
            // fc2.Version.
            if (fc2 == null) return null;

            return new FeatureCapabilityModel(fc2);
        }

        /// <summary>
        /// Returns the stored new-format object, which is null when the model was built from an
        /// old-format struct.
        /// </summary>
        public static implicit operator FeatureCapability(FeatureCapabilityModel item)
        {
            if (item == null) return null;

            else
                return item._fc2;
        }


        /// <summary>
        /// Internal and virtual, so a subclass can change which branch every property reads. It
        /// returns 0 for the old-format branch and 1 for the new-format branch.
        /// </summary>
        internal virtual int VersionRangeCheck(int version)
        {
            // Code 1 gives 0. Otherwise integer division picks out 0 and 2 to 9: for 4, (4 + 10) /
            // 10 = 1, giving branch 1; for 10, 20 / 10 = 2, and for -1, 9 / 10 = 0, so both fall
            // to the final return of 0.
            if (version == 1) return 0; // old feature capability with mutiple unrelated descriptions

            else if ((version + 10) / 10 == 1) return 1; // new feature capability with single descripton

            else return 0;
        }
    }
}
