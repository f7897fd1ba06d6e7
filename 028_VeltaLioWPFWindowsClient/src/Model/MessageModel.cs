/*
 * A single chat message: its header, body text and message type, each held in ModelBase's value
 * store under its property name. Instance gives one shared object. Because no constructor is
 * declared, the implicit public one also lets code create separate messages, such as the entries
 * in ParticipantModel.ChatMessages.
 */
using VeltaLio.WPF.CustomControls;
using VeltaLio.WPF.CustomControls.Utils;
using System.Reflection;

namespace VeltaLio.WPF.WindowsClient.Model
{
    public class MessageModel : ModelBase
    {
        private static MessageModel _instance;
        public static MessageModel Instance => _instance ?? (_instance = new MessageModel());

        public string Header
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public string Text
        {
            get => GetValue<string>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }

        public ChatMessageType MessageType
        {
            get => GetValue<ChatMessageType>(MethodBase.GetCurrentMethod().GetPropertyName());

            set => SetValue(MethodBase.GetCurrentMethod().GetPropertyName(), value);
        }
    }
}
