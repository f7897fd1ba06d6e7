/*
 * Describes the file manager tool for the tool UI through one lazily created instance that
 * implements IToolUI. The constructor runs Init, which sets the start state, the tool id, the
 * display name and whether the tool begins authenticated. Init copies IsUnAttendedMode from
 * DeviceStateModel at the time it runs, so a later change to that flag is not picked up until Init
 * is called again.
 */
using VeltaLio.WPF.CustomControls;
using VeltaLio.WPF.CustomControls.Utils;
using System.Reflection;
using System.Threading;

namespace VeltaLio.WPF.WindowsClient.Model
{
    public class FileManagerModel : ModelBase, IToolUI
    {        
        private static FileManagerModel instance;
        public static FileManagerModel Instance => instance ?? (instance = new FileManagerModel());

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
        /// <summary>
        /// The synchronization context captured belongs to whichever thread first reads Instance.
        /// </summary>
        private FileManagerModel() : base(SynchronizationContext.Current)
        {
            Init();
        }

        /// <summary>
        /// Public so that callers can restore the defaults. Description is left unchanged.
        /// </summary>
        public void Init()
        {
            ToolState = ItemToolState.start;
            ToolId = ItemToolId.FileFolder;
            ToolName = "File Manager";
            // Reading DeviceStateModel.Instance here creates that singleton if it does not exist
            // yet.
            IsAuthenticated = DeviceStateModel.Instance.IsUnAttendedMode;
        }
    }
}
