/*
 * Keeps one lazily created shared instance whose StateObject is loaded from the apData JSON file
 * on construction and can be saved back. State supplies a new StateObject when none was loaded,
 * and clearing sessions deletes each session's temp file before emptying the list.
 */
using VeltaLio.Diagnostics;
using System;
using System.IO;

namespace VeltaLio.Device.Tools.FileManager
{
    public class AppLocalDataHelper
    {
        StateObject _stateObject;
        static AppLocalDataHelper instance;
        /// <summary>
        /// Private, so the only path in is Instance, and the first access reads the file.
        /// </summary>
        AppLocalDataHelper()
        {
            LoadStateObject();
        }
        string apDataFile = "apData";
        public void LoadStateObject()
        {
            _stateObject = StateObject.LoadJSON(apDataFile);
        }
        public void SaveStateObject()
        {
            // Goes through State, so a null _stateObject is replaced by a new StateObject before
            // saving.
            State.SaveJSON(apDataFile);
        }
        public static AppLocalDataHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppLocalDataHelper();
                }
                return instance;
            }
        }
        public StateObject State
        {
            get
            {
                if (_stateObject == null)
                {
                    _stateObject = new StateObject();
                }
                return _stateObject;
            }
        }
        public void ClearFileManagerSessionInfos()
        {
            try
            {
                foreach (FileTransferSession session in State.FileTransferStates)
                {
                    if (File.Exists(session.TempFile))
                    {
                        File.Delete(session.TempFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(AppLocalDataHelper), nameof(ClearFileManagerSessionInfos), ex);
            }
            // Sits outside the try, so the list is emptied even when a delete throws partway
            // through.
            Instance.State.FileTransferStates.Clear();
        }
    }
}
