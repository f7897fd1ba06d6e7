/*
 * Keeps the text shown in the event log view in a single lazily created instance: a list of file
 * names, the content of a file, and live event lines. The private constructor creates the three
 * collections empty, so callers can add to them straight away. It calls ModelBase's parameterless
 * constructor, unlike models here that pass a synchronization context.
 */
using VeltaLio.WPF.CustomControls.Utils;
using System.Collections.ObjectModel;
using System.Reflection;

namespace VeltaLio.WPF.WindowsClient.Model
{
    public class EventLogViewModel : ModelBase
    {
        private static EventLogViewModel _instance;
        private EventLogViewModel()
        {
            RealTimeEvent = new ObservableCollection<string>();
            FileContent = new ObservableCollection<string>();
            FileList = new ObservableCollection<string>();
        }
        /// <summary>
        /// Created on the first read; no code here ever clears it, so the collections last for the
        /// whole process.
        /// </summary>
        public static EventLogViewModel Instance => _instance ?? (_instance = new EventLogViewModel());

        public ObservableCollection<string> FileList
        {
            get => GetValue<ObservableCollection<string>>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ObservableCollection<string> RealTimeEvent
        {
            get => GetValue<ObservableCollection<string>>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ObservableCollection<string> FileContent
        {
            get => GetValue<ObservableCollection<string>>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

    }
}
