/*
 * Keeps the chat message list and the participant list for the session in a singleton that can be
 * discarded. UpdateParticipantsList rebuilds the visible list from an incoming ParticipantsList.
 * It puts an "Everyone" entry first and drops entries with Id 0. GetParticipant looks entries up
 * by id, and Dispose empties both lists and clears the instance, so the next read of Instance
 * builds a new, empty model.
 */
using VeltaLio.Application.Communication.Messages;
using LocalizationManager = VeltaLio.Application.Localization.InternationalizationManager;
using VeltaLio.WPF.CustomControls.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace VeltaLio.WPF.WindowsClient.Model
{
    public class ParticipantModel : ModelBase, IDisposable
    {
        private static ParticipantModel instance = null;
        /// <summary>
        /// Readonly and created in the constructor, so outside code can change the contents but
        /// cannot swap the collection.
        /// </summary>
        private readonly ObservableCollection<MessageModel> chatMessages;
        private readonly ObservableCollection<Participant> participantList;

        public static ParticipantModel Instance
        {
            get { return instance ?? (instance = new ParticipantModel()); }
        }

        public ObservableCollection<MessageModel> ChatMessages => chatMessages;

        public ObservableCollection<Participant> ParticipantList => participantList;

        private ParticipantModel()
        {
            chatMessages = new ObservableCollection<MessageModel>();
            participantList = new ObservableCollection<Participant>();
        }

        /// <summary>
        /// A null list leaves everything unchanged. Otherwise, incoming Ids 0, 5 and 7 give the
        /// entries Everyone (65535), 5 and 7.
        /// </summary>
        public void UpdateParticipantsList(ParticipantsList list)
        {
            if (participantList != null && list != null)
            {
                // Participants keeps the raw incoming list, including any Id 0 entries that are
                // left out of ParticipantList.
                Participants = list;
                ParticipantList?.Clear();
                // UInt16.MaxValue (65535) marks the "Everyone" entry, so GetParticipant(65535)
                // returns it. Its name comes from the localization manager at rebuild time.
                ParticipantList.Add(new Participant { Id = UInt16.MaxValue, Name = LocalizationManager.Instance.GetPropertyValue("Everyone") });

                foreach (var item in list.List)
                {
                    if (item.Id != 0)
                    {
                        ParticipantList.Add(item);
                    }
                }

                // A negative index is raised to 0, which selects "Everyone". A positive index is
                // kept as it is, even if the rebuilt list is now shorter.
                if (SelectedIndex <= 0)
                    SelectedIndex = 0;
            }
        }

        public ParticipantsList Participants { get; private set; }

        /// <summary>
        /// Returns the first entry with a matching id, or null when there is none.
        /// </summary>
        public Participant GetParticipant(int id)
        {
            return ParticipantList?.FirstOrDefault(a => a.Id == id);
        }

        public int SelectedIndex
        {
            get => GetValue<int>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public void Dispose()
        {
            chatMessages?.Clear();
            participantList?.Clear();
            // Clearing the static field makes the next Instance read create a fresh model;
            // references that were already held still point to the old, emptied object.
            instance = null;
        }
    }
}
