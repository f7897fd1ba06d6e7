/*
 * Turns a device's capability text, made of name=value lines, into a tree of nested objects
 * describing screen image, keys, device information, network, streaming, mouse, chat and
 * whiteboard support. GetNvList splits the text into a dictionary, and
 * PopulateFeatureCapabilitySupport looks up fixed dotted names in it, converting values through
 * GetBoolValue, GetIntValue or Boolean.TryParse. Names missing from the text leave field defaults
 * in place, except image orientation and rotation, which are reassigned on every parse. Lists are
 * appended to and never cleared, so parsing twice into one instance accumulates entries.
 */
using System;
using System.Collections.Generic;
using VeltaLio.Diagnostics;
using VeltaLio.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    public class FeatureCapabilityStruct
    {
        /// <summary>
        /// Kept when the text has no FC.Version entry.
        /// </summary>
        public Int32 Version = 1;

        /// <summary>
        /// Screen size, orientation and scaling support, filled from the RC.Img.* entries.
        /// </summary>
        public DeviceImage Img = new DeviceImage();

        public DeviceKeys Keys = new DeviceKeys();

        public DevInfo DeviceInfo = new DevInfo();

        public Network Nwk = new Network();

        public RemoteControl RC = new RemoteControl();

        public MouseSupport Mouse = new MouseSupport();

        public ChatSupport Chat = new ChatSupport();

        public WhiteBoardSupported WhiteBoard = new WhiteBoardSupported();

        public FeatureCapabilityStruct()
        { }

        /// <summary>
        /// Parses at construction; the parameterless constructor leaves every default in place.
        /// </summary>
        public FeatureCapabilityStruct(String nvString)
        {
            Parse(nvString);
        }

        /// <summary>
        /// May be called again on the same instance: scalar fields are overwritten only for names
        /// present, while list entries from earlier calls stay.
        /// </summary>
        public void Parse(String sCap)
        {
            // An empty or null text yields an empty dictionary, leaving an object with defaults,
            // BottomUp true and no rotation.
            var nvPair = FeatureCapabilityStruct.GetNvList(sCap);
            PopulateFeatureCapabilitySupport(nvPair);
        }

        /// <summary>
        /// The whole text is trimmed, split on '\n', and each kept line trimmed, so '\r\n' endings
        /// work. Lines without '=' are dropped; a line is split on every '=' and only the first two
        /// pieces are used, so 'a = b=c' gives key 'a' and value 'b'.
        /// </summary>
        public static Dictionary<string, string> GetNvList(String sCap)
        {
            Dictionary<String, String> dKeysPair = new Dictionary<String, String>();
            // Any exception, such as a null input or a repeated name making Add throw, is
            // swallowed and the pairs gathered up to that point are returned.
            try
            {
                sCap = sCap.Trim();
                String[] sCapLinArry = sCap.Split(new char[] { '\n' });

                List<string> validList = new List<string>();
                for (int i = 0; i < sCapLinArry.Length; i++)
                {
                    if (sCapLinArry[i].Contains("="))
                        validList.Add(sCapLinArry[i].Trim());
                }

                for (int i = 0; i < validList.Count; i++)
                {
                    String[] array = validList[i].Split(new char[] { '=' });
                    dKeysPair.Add(array[0].Trim(), array[1].Trim());
                }
            }
            catch (Exception)
            { }

            return dKeysPair;
        }

        /// <summary>
        /// Each block checks for its name before reading it, so a missing name keeps the current
        /// value; GetIntValue turns a malformed number into -1 and GetBoolValue turns a malformed
        /// flag into false, and both results are stored.
        /// </summary>
        private void PopulateFeatureCapabilitySupport(Dictionary<String, String> nvPair)
        {
            FeatureCapabilityStruct fCap = this;

            String sEntry = "FC.Version";

            if (nvPair.ContainsKey(sEntry))
                fCap.Version = GetIntValue(sEntry, nvPair[sEntry]);

            // Width and height stay 0 when absent and become -1 when malformed.
            sEntry = "RC.Img.Width";
            if (nvPair.ContainsKey(sEntry))
                fCap.Img.Width = GetIntValue(sEntry, nvPair[sEntry]);

            sEntry = "RC.Img.Height";
            if (nvPair.ContainsKey(sEntry))
                fCap.Img.Height = GetIntValue(sEntry, nvPair[sEntry]);

            // Orientation 1 means top-down; any other number, including -1 from a bad value, means
            // bottom-up, and a missing entry also sets bottom-up, overwriting an earlier value.
            sEntry = "RC.Img.Orientation";
            if (nvPair.ContainsKey(sEntry))
                fCap.Img.BottomUp = !(GetIntValue(sEntry, nvPair[sEntry]) == 1);
            else
                fCap.Img.BottomUp = true;

            // Rotation starts at None and is assigned even when the name is absent. The number is
            // read as Rotation flags, so 3 gives Left | Right and 5 gives Left | Rotate180.
            sEntry = "RC.Img.ScreenOrientation";
            FeatureCapabilityStruct.DeviceImage.Rotation rotation = FeatureCapabilityStruct.DeviceImage.Rotation.None;
            if (nvPair.ContainsKey(sEntry))
            {
                try
                {
                    // Enum.ToObject does not check the number against defined flags, so a value
                    // such as 9 or a -1 from a bad entry is stored as is.
                    rotation = (FeatureCapabilityStruct.DeviceImage.Rotation)Enum.ToObject(typeof(FeatureCapabilityStruct.DeviceImage.Rotation), GetIntValue(sEntry, nvPair[sEntry]));
                }
                catch
                {
                    rotation = FeatureCapabilityStruct.DeviceImage.Rotation.None;
                }
            }
            fCap.Img.RotationSupport = rotation;

            // The format list is read only when RC.Streaming parses as true; items are split on
            // ',' without trimming, so 'a, b' stores 'a' and ' b'.
            sEntry = "RC.Streaming";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.RC.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                if (fCap.RC.Supported)
                {
                    String sEntryList = "RC.Streaming.List";

                    if (nvPair.ContainsKey(sEntryList))
                    {
                        String[] streamFormatList = nvPair[sEntryList].Split(new char[] { ',' });
                        if (streamFormatList != null)
                        {
                            for (int format = 0; format < streamFormatList.Length; format++)
                            {
                                fCap.RC.List.Add(streamFormatList[format]);
                            }
                        }
                    }
                }
            }

            // Mouse, chat and whiteboard use Boolean.TryParse: an unparseable value leaves the
            // field unchanged and nothing is logged, unlike the GetBoolValue fields.
            sEntry = "RC.Mouse.Movement";
            if (nvPair.ContainsKey(sEntry))
            {
                Boolean isSupported = false;
                if (Boolean.TryParse(nvPair[sEntry], out isSupported))
                    fCap.Mouse.Movement = isSupported;
            }

            sEntry = "RC.Chat.Supported";
            if (nvPair.ContainsKey(sEntry))
            {
                Boolean isSupported = false;
                if (Boolean.TryParse(nvPair[sEntry], out isSupported))
                    fCap.Chat.Supported = isSupported;
            }

            sEntry = "RC.WhiteBoard.Supported";
            if (nvPair.ContainsKey(sEntry))
            {
                Boolean isSupported = false;
                if (Boolean.TryParse(nvPair[sEntry], out isSupported))
                    fCap.WhiteBoard.Supported = isSupported;
            }

            // MaxLevel keeps its default of 7 unless the feature parses as true and a level is
            // given; a malformed level becomes -1.
            sEntry = "RC.Img.Rsl";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.Img.Resolution.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                if (fCap.Img.Resolution.Supported && nvPair.ContainsKey("RC.Img.Rsl.Level"))
                {
                    sEntry = "RC.Img.Rsl.Level";
                    fCap.Img.Resolution.MaxLevel = GetIntValue(sEntry, nvPair[sEntry]);
                }
            }

            // Same scheme as resolution, with a default MaxLevel of 5.
            sEntry = "RC.Img.Resize";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.Img.Resize.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                if (fCap.Img.Resize.Supported && nvPair.ContainsKey("RC.Img.Resize.Level"))
                {
                    sEntry = "RC.Img.Resize.Level";
                    fCap.Img.Resize.MaxLevel = GetIntValue(sEntry, nvPair[sEntry]);
                }
            }

            // Tap and printable-ASCII flags have no list; a malformed value is logged and stored
            // as false.
            sEntry = "RC.Keys.Taps";
            if (nvPair.ContainsKey(sEntry))
                fCap.Keys.TapSupported = GetBoolValue(sEntry, nvPair[sEntry]);

            sEntry = "RC.Keys.ASCII";
            if (nvPair.ContainsKey(sEntry))
                fCap.Keys.PrintableASCII = GetBoolValue(sEntry, nvPair[sEntry]);

            // Unlike streaming, the key list is read whether or not the Supported flag parsed as
            // true.
            sEntry = "RC.Keys.Ctrl";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.Keys.CtrlKeys.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sCtrlList = "RC.Keys.Ctrl.List";
                if (nvPair.ContainsKey(sCtrlList))
                {
                    PopulateKeysControlList(nvPair[sCtrlList], fCap);
                }
            }

            sEntry = "RC.Keys.Nav";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.Keys.NavKeys.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sNavList = "RC.Keys.Nav.List";
                if (nvPair.ContainsKey(sNavList))
                {
                    PopulateKeysNavigationList(nvPair[sNavList], fCap);
                }
            }

            // The device information and network lists, and the sub-entries below, are read
            // regardless of their Supported flag and stored untrimmed.
            sEntry = "RC.DevInfo";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.List.Add(sList[i]);
                        }
                    }
                }
            }

            sEntry = "RC.Network";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.Nwk.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.Network.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.Nwk.List.Add(sList[i]);
                        }
                    }
                }
            }

            // OS info
            sEntry = "RC.DevInfo.OS.Build";
            // These names begin with RC.DevInfo. but are separate entries, filled even when
            // RC.DevInfo itself is absent.
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.OS.Build.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.OS.Build.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.OS.Build.List.Add(sList[i]);
                        }
                    }
                }
            }

            // Platform info
            sEntry = "RC.DevInfo.Platform";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.Platform.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.Platform.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.Platform.List.Add(sList[i]);
                        }
                    }
                }
            }

            // Processor info
            sEntry = "RC.DevInfo.Processor";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.Processor.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.Processor.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.Processor.List.Add(sList[i]);
                        }
                    }
                }
            }

            // Memory info
            sEntry = "RC.DevInfo.Memory";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.Memory.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.Memory.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.Memory.List.Add(sList[i]);
                        }
                    }
                }
            }

            // PrimaryStorage info
            sEntry = "RC.DevInfo.PrimaryStorage";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.PrimaryStorage.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.PrimaryStorage.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.PrimaryStorage.List.Add(sList[i]);
                        }
                    }
                }
            }

            // SecondaryStorage info
            sEntry = "RC.DevInfo.SecondaryStorage";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.SecondaryStorage.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.SecondaryStorage.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.SecondaryStorage.List.Add(sList[i]);
                        }
                    }
                }
            }

            // Battery info
            sEntry = "RC.DevInfo.Battery";
            if (nvPair.ContainsKey(sEntry))
            {
                fCap.DeviceInfo.Battery.Supported = GetBoolValue(sEntry, nvPair[sEntry]);

                String sEntryList = "RC.DevInfo.Battery.List";
                if (nvPair.ContainsKey(sEntryList))
                {
                    String[] sList = nvPair[sEntryList].Split(new char[] { ',' });
                    if (sList != null)
                    {
                        for (int i = 0; i < sList.Length; i++)
                        {
                            fCap.DeviceInfo.Battery.List.Add(sList[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a comma-separated value is read, so a lone 'UP' adds nothing. Names are matched
        /// after trimming and upper-casing, unknown names are skipped and repeats are added again,
        /// so 'up, Left,zoom,UP' adds Up, Left and Up.
        /// </summary>
        private void PopulateKeysNavigationList(String sNavList, FeatureCapabilityStruct fcap)
        {
            if (sNavList.Contains(","))
            {
                String[] array = sNavList.Split(new char[] { ',' });
                foreach (String s in array)
                {
                    switch (s.ToUpper().Trim())
                    {
                        case "LSK":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_LSK);
                            break;
                        case "RSK":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_RSK);
                            break;
                        case "UP":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Up);
                            break;
                        case "DOWN":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Down);
                            break;
                        case "LEFT":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Left);
                            break;
                        case "RIGHT":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Right);
                            break;
                        case "CENTER":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Center);
                            break;
                        case "HOME":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Home);
                            break;
                        case "BACK":
                            fcap.Keys.NavKeys.List.Add(VirtualKey.VK_Nav_Back);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// "BACK" maps to VK_Ctrl_Back and "ESC" to VK_Ctrl_Esc here, unlike the navigation list; a
        /// single name without a comma is ignored.
        /// </summary>
        private void PopulateKeysControlList(String sCtrlList, FeatureCapabilityStruct fcap)
        {
            if (sCtrlList.Contains(","))
            {
                String[] array = sCtrlList.Split(new char[] { ',' });
                foreach (String s in array)
                {
                    // Same matching as the navigation list: trimmed, case-insensitive, with
                    // unknown names skipped.
                    switch (s.ToUpper().Trim())
                    {
                        case "ENTER":
                            fcap.Keys.CtrlKeys.List.Add(VirtualKey.VK_Ctrl_Enter);
                            break;
                        case "BACK":
                            fcap.Keys.CtrlKeys.List.Add(VirtualKey.VK_Ctrl_Back);
                            break;
                        case "TAB":
                            fcap.Keys.CtrlKeys.List.Add(VirtualKey.VK_Ctrl_Tab);
                            break;
                        case "ESC":
                            fcap.Keys.CtrlKeys.List.Add(VirtualKey.VK_Ctrl_Esc);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Boolean.Parse accepts 'true' or 'false' in any case with surrounding spaces; a value
        /// such as '1' or 'yes' is logged and yields false, which callers cannot tell from a real
        /// false.
        /// </summary>
        private Boolean GetBoolValue(String name, String value)
        {
            try
            {
                return Boolean.Parse(value);
            }
            catch (Exception e)
            {
                Logger.Log("Parse Failed Name: " + name + " Value: " + value + " " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Failures are logged and yield -1, so a text value of -1 and a malformed value look the
        /// same to callers.
        /// </summary>
        private int GetIntValue(String name, String value)
        {
            try
            {
                return Int32.Parse(value);
            }
            catch (Exception e)
            {
                Logger.Log("Parse Failed Name: " + name + " Value: " + value + " " + e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Streaming support; List holds the raw format names from RC.Streaming.List.
        /// </summary>
        public class RemoteControl
        {
            public Boolean Supported;

            public List<String> List = new List<String>();
        }

        /// <summary>
        /// Set only through Boolean.TryParse of RC.Chat.Supported; stays false otherwise.
        /// </summary>
        public class ChatSupport
        {
            public Boolean Supported;
        }

        public class WhiteBoardSupported
        {
            public Boolean Supported;
        }

        public class DeviceImage
        {
            public Int32 Width;

            public Int32 Height;

            /// <summary>
            /// Flags, so one number can report several rotations by combining bits.
            /// </summary>
            [Flags]
            public enum Rotation
            {
                None = 0x00,
                Left = 0x01,
                Right = 0x02,
                Rotate180 = 0x04
            }

            public Rotation RotationSupport;

            public ImgResolution Resolution = new ImgResolution();

            public ImgResize Resize = new ImgResize();

            /// <summary>
            /// True unless RC.Img.Orientation is exactly 1.
            /// </summary>
            public Boolean BottomUp = true;

            /// <summary>
            /// CurrentLevel is never set by parsing; MaxLevel defaults to 7 when the text gives no
            /// level.
            /// </summary>
            public class ImgResolution
            {
                public Boolean Supported;

                public Int32 CurrentLevel;

                public Int32 MaxLevel = 7;
            }

            /// <summary>
            /// Works like ImgResolution, with MaxLevel defaulting to 5.
            /// </summary>
            public class ImgResize
            {
                public Boolean Supported;

                public Int32 CurrentLevel;

                public Int32 MaxLevel = 5;
            }
        }

        public class DeviceKeys
        {
            public Boolean TapSupported;

            public Boolean PrintableASCII;

            /// <summary>
            /// Filled from RC.Keys.Ctrl and its list; List holds only the four recognised control
            /// keys, possibly repeated.
            /// </summary>
            public class Ctrl
            {
                public Boolean Supported;

                public List<VirtualKey> List = new List<VirtualKey>();
            }

            public Ctrl CtrlKeys = new Ctrl();

            /// <summary>
            /// Filled from RC.Keys.Nav and its list; List may hold repeats if the text names a key
            /// twice.
            /// </summary>
            public class NavigationKeys
            {
                public Boolean Supported;

                public List<VirtualKey> List = new List<VirtualKey>();
            }

            public NavigationKeys NavKeys = new NavigationKeys();
        }

        /// <summary>
        /// Top-level Supported and List come from RC.DevInfo; each nested part has its own
        /// RC.DevInfo.* entries.
        /// </summary>
        public class DevInfo
        {
            public class DeviceOS
            {
                public class DeviceBuild
                {
                    public Boolean Supported;

                    public List<String> List = new List<String>();
                }

                /// <summary>
                /// Filled from RC.DevInfo.OS.Build and RC.DevInfo.OS.Build.List.
                /// </summary>
                public DeviceBuild Build = new DeviceBuild();
            }

            public class DevicePlatform
            {
                public Boolean Supported;

                public List<String> List = new List<String>();
            }

            public class DeviceProcessor
            {
                public Boolean Supported;

                public List<String> List = new List<String>();
            }

            public class DeviceMemory
            {
                public Boolean Supported;

                public List<String> List = new List<String>();
            }

            public class DevicePrimaryStorage
            {
                public Boolean Supported;

                public List<String> List = new List<String>();
            }

            public class DeviceSecondaryStorage
            {
                public Boolean Supported;

                public List<String> List = new List<String>();
            }

            public class DeviceBattery
            {
                public Boolean Supported;

                public List<String> List = new List<String>();
            }

            public Boolean Supported;

            public List<String> List = new List<String>();

            public DeviceOS OS = new DeviceOS();

            public DevicePlatform Platform = new DevicePlatform();

            public DeviceProcessor Processor = new DeviceProcessor();

            public DeviceMemory Memory = new DeviceMemory();

            public DevicePrimaryStorage PrimaryStorage = new DevicePrimaryStorage();

            public DeviceSecondaryStorage SecondaryStorage = new DeviceSecondaryStorage();

            public DeviceBattery Battery = new DeviceBattery();
        }

        /// <summary>
        /// Filled from RC.Network and RC.Network.List, with list entries stored untrimmed.
        /// </summary>
        public class Network
        {
            public Boolean Supported;

            public List<String> List = new List<String>();
        }

        /// <summary>
        /// Movement stays false unless RC.Mouse.Movement parses as true.
        /// </summary>
        public class MouseSupport
        {
            public Boolean Movement;
        }
    }
}
