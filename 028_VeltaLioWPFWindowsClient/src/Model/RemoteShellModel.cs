/*
 * Holds the display state of the remote shell tool as a singleton created on first access. Each
 * property is stored in the ModelBase value store under a key derived from the running accessor
 * through reflection, so a property's getter and setter share one entry. The constructor passes
 * the base the SynchronizationContext of whichever thread first reads Instance, and Init then
 * fills in the default values.
 */
using VeltaLio.WPF.CustomControls;
using VeltaLio.WPF.CustomControls.Utils;
using System.Reflection;
using System.Threading;

namespace VeltaLio.WPF.WindowsClient.Model
{
    // Declared inside the namespace so that it is found before VeltaLio.GenericExtensions.
    using GenericExtensions = VeltaLio.WPF.CustomControls.Utils.GenericExtensions;

    public class RemoteShellModel : ModelBase, IToolUI
    {
        private static RemoteShellModel instance;
        public static RemoteShellModel Instance { get { return instance ?? (instance = new RemoteShellModel()); } }

        /// <summary>
        /// SynchronizationContext.Current is null on a thread that has none, such as a plain worker
        /// thread, so the thread that first reads Instance decides what the base receives.
        /// </summary>
        private RemoteShellModel() : base(SynchronizationContext.Current)
        {
            Init();
        }

        public void Init()
        {
            ToolState = ItemToolState.ENABLED;
            ToolId = ItemToolId.RemoteShell;
            ToolName = "Remote Shell";
            // This is a copy taken when Init runs; later changes to unattended mode show up here
            // only if Init is called again.
            IsAuthenticated = DeviceStateModel.Instance.IsUnAttendedMode;
        }

        public ItemToolState ToolState { get => GetValue<ItemToolState>(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod())); set => SetValue(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod()), value); }
        public ItemToolId ToolId { get => GetValue<ItemToolId>(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod())); set => SetValue(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod()), value); }
        public string ToolName { get => GetValue<string>(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod())); set => SetValue(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod()), value); }
        public string Description { get => GetValue<string>(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod())); set => SetValue(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod()), value); }
        public bool IsAuthenticated { get => GetValue<bool>(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod())); set => SetValue(GenericExtensions.GetPropertyName(MethodBase.GetCurrentMethod()), value); }
    }
}
