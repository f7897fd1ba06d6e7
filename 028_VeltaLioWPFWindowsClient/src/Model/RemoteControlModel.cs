/*
 * Describes the screen-share tool for the tool UI through one lazily created IToolUI instance. It
 * holds the tool state, elevation, play/pause toggle, alert text and the clipboard formats
 * supported in the session. The constructor runs Init, which sets the defaults and starts the
 * clipboard format list empty. Until other code fills that list, IsClipboardFormatSupported
 * returns false for every format. Like FileManagerModel, the starting authentication flag is
 * copied from DeviceStateModel.IsUnAttendedMode when Init runs.
 */
using VeltaLio.Application.Communication.Models;
using static VeltaLio.Tools.RemoteControl.DeviceInformation.FeatureCapability.RC.Clipboard;
using VeltaLio.WPF.CustomControls;
using VeltaLio.WPF.CustomControls.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace VeltaLio.WPF.WindowsClient.Model
{
    public class RemoteControlModel : ModelBase, IToolUI
    {
        private static RemoteControlModel instance;
        public static RemoteControlModel Instance => instance ?? (instance = new RemoteControlModel());

        public ItemToolState ToolState
        {
            get => GetValue<ItemToolState>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ItemToolId ToolId
        {
            get => GetValue<ItemToolId>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public RemoteControlTool RCTool
        {
            get => GetValue<RemoteControlTool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string ToolName
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string Description
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsAuthenticated
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsElevated
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public bool IsEnablePlayPause
        {
            get => GetValue<bool>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ItemElevateMode SessionElevation
        {
            get => GetValue<ItemElevateMode>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ItemToggleButtonMode ToggleMode
        {
            get => GetValue<ItemToggleButtonMode>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string AlertMessage
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        /// <summary>
        /// A plain auto-property, outside ModelBase's store; because the setter is public it can be
        /// replaced or set to null, which IsClipboardFormatSupported allows for.
        /// </summary>
        public List<ClipboardFormat> ClipboardSupportedFormats { get; set; }

        /// <summary>
        /// Not touched by Init, so it keeps its value when the other defaults are restored.
        /// </summary>
        public bool IsWhiteBoardInSession { get; set; }

        /// <summary>
        /// Captures the synchronization context of whichever thread first reads Instance.
        /// </summary>
        private RemoteControlModel() : base(SynchronizationContext.Current)
        {
            Init();
        }

        /// <summary>
        /// Restores the defaults: the start state, non-elevated Standard elevation, play/pause
        /// enabled with the toggle on Pause, and a new empty clipboard list. RCTool, Description
        /// and AlertMessage keep their values.
        /// </summary>
        public void Init()
        {
            ToolState = ItemToolState.start;
            ToolId = ItemToolId.RemoteControl;
            ToolName = "Screen Share";
            // Reading DeviceStateModel.Instance here creates that singleton if it does not exist
            // yet.
            IsAuthenticated = DeviceStateModel.Instance.IsUnAttendedMode;
            IsElevated = false;
            IsEnablePlayPause = true;
            ToggleMode = ItemToggleButtonMode.Pause;
            SessionElevation = ItemElevateMode.Standard;
            // A new list, so formats added before Init is called again are dropped.
            ClipboardSupportedFormats = new List<ClipboardFormat>();
        }

        /// <summary>
        /// Reads the property once into a local, then treats a null list as "no formats supported"
        /// and otherwise checks each entry for equality.
        /// </summary>
        public bool IsClipboardFormatSupported(ClipboardFormat format)
        {
            var list = ClipboardSupportedFormats;
            if (list == null)
            {
                return false;
            }

            return list.Any(c => c == format);
        }
    }
}
