/*
 * Shows the chat panel for the selected participant, rendering both incoming agent messages and
 * the user's own sends into the shared ParticipantModel chat list. Incoming messages arrive
 * through ProcessChatMessage and outgoing ones through SendMessage; both go through
 * AddChatMessage, which decodes the payload and looks up the sender's name. Outgoing messages are
 * added locally first, then wrapped in a "view.ui.chat" JMessage and sent over AgentIPCClient. The
 * combo box selection sets currentParticipant, which SendMessage needs before it sends anything.
 */
using VeltaLio.Application.Communication.Messages;
using VeltaLio.WPF.CustomControls;
using VeltaLio.WPF.WindowsClient.Model;
using LocalizationManager = VeltaLio.Application.Localization.InternationalizationManager;
using VeltaLio.WPF.WindowsClient.Helper;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using VeltaLio.Net;
using System.Reflection;
using System.Linq.Expressions;


namespace VeltaLio.WPF.WindowsClient.View
{
    /// <summary>
    /// Interaction logic for ChatView.xaml
    /// </summary>
    public partial class ChatView : UserControl
    {
        /// <summary>
        /// Message type codes shared by ProcessChatMessage, AddChatMessage and SendMessage; a
        /// received message of any other type adds no chat entry.
        /// </summary>
        private const ushort TextMessageType = 1;
        private const ushort BuzzMessageType = 2;

        public ChatView()
        {
            InitializeComponent();

            DataContext = ParticipantModel.Instance;
            chatWindow.StartChat += ChatWindow_StartChat;
            Loaded += ChatView_Loaded;
        }
        
        private void ChatView_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults the recipient to the first participant so that SendMessage has a target
            // without the user choosing one.
            if (combo_Participants.SelectedItem == null)
            {
                combo_Participants.SelectedIndex = 0;
            }
            chatWindow.ErrorText = LocalizationManager.Instance.GetPropertyValue("No_Message");
            chatWindow.StartButtonText = LocalizationManager.Instance.GetPropertyValue("Start_a_new_one");
        }


        /// <summary>
        /// Recipient for SendMessage; it stays null until the combo selection is a Participant, and
        /// while it is null nothing is sent.
        /// </summary>
        private Participant currentParticipant = null;

        public void ProcessChatMessage(Message message)
        {
            if (message != null)
            {
                switch (message.MessageType)
                {
                    // A buzz plays the embedded resource whose name ends in buzz.wav before it is
                    // listed as received.
                    case BuzzMessageType:
                        var assmbly = Assembly.GetExecutingAssembly();
                        var s = assmbly?.GetManifestResourceNames().Single(str => str.EndsWith("buzz.wav"));
                        if (s != null)
                        {
                            using (Stream wavStream = assmbly.GetManifestResourceStream(s))
                            {
                                SoundPlayer sPlayer = new SoundPlayer(wavStream);
                                sPlayer.Play();
                            }
                            AddChatMessage(message, ChatMessageType.Receive);
                        }
                        break;
                    case TextMessageType:
                        AddChatMessage(message, ChatMessageType.Receive);
                        break;
                }
                // The panel is shown for any non-null message, including types that match neither
                // case.
                panel_chatMessage.Visibility = Visibility.Visible;
            }
        }
        private void AddChatMessage(Message message, ChatMessageType messageType)
        {
            var obj = new MessageModel();
            obj.MessageType = messageType;
            // The header is left unset when the sender id is not a known participant.
            var participant = ParticipantModel.Instance.GetParticipant(message.From);
            if (participant != null)
            {
                obj.Header = participant.Name;
            }
            if (message.MessageType == BuzzMessageType)
            {
                // Buzz messages show the localized Buzz text whatever their payload holds.
                obj.Text = LocalizationManager.Instance.GetPropertyValue("Buzz");
            }
            else if (message.MessageType == TextMessageType)
            {
                // The payload is UTF-16 text, matching the encoding SendMessage uses; for example
                // "hi " arrives as six bytes and becomes "hi" after trimming.
                obj.Text = Encoding.Unicode.GetString(message.Payload).Trim();
            }
            ParticipantModel.Instance.ChatMessages.Add(obj);
            txtContent?.Focus();
        }

        private void ChatWindow_StartChat(object sender, EventArgs e)
        {
            panel_chatMessage.Visibility = Visibility.Visible;
        }

        private async void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            await SendMessage(txtContent.Text,TextMessageType);
        }

        private async void ButtonBuzz_Click(object sender, RoutedEventArgs e)
        {
            await SendMessage(LocalizationManager.Instance.GetPropertyValue("Buzz"), BuzzMessageType);
        }

        private void Combo_Participants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combo_Participants.SelectedItem is Participant)
            {
                currentParticipant = combo_Participants.SelectedItem as Participant;
            }
        }

        private async void TxtContent_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter inserts a line break at the caret instead of sending: with "abcdef" and
            // the caret at 3, the text becomes "abc", a newline, then "def", and the caret moves
            // to 5.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                var carelindex = txtContent.CaretIndex;
                txtContent.Text = txtContent.Text.Insert(carelindex, Environment.NewLine);
                txtContent.CaretIndex = carelindex + Environment.NewLine.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Plain Enter is marked handled so the box does not add a newline; text that is
                // only whitespace is cleared rather than sent.
                e.Handled = true;
                if (!string.IsNullOrEmpty(txtContent.Text.Trim()))
                {
                    await SendMessage(txtContent.Text,TextMessageType);
                }
                else
                {
                    txtContent.Text = "";
                }
            }
        }

        private async Task SendMessage(string txt_message,ushort messageType) 
        {
            // With no participant selected the call does nothing, and the typed text stays in the
            // box.
            if (currentParticipant != null)
            {
                var message = new Message()
                {
                    To = currentParticipant.Id,
                    MessageType = messageType,
                    Payload = Encoding.Unicode.GetBytes(txt_message),
                    MessageId = $"{Guid.NewGuid()}"
                };
                // The entry is shown locally as sent before the IPC call, so it appears even if
                // sending later fails.
                AddChatMessage(message, ChatMessageType.Send);
                txtContent.Text = "";
                txtContent.Focus();

                var jsonMessage = new JMessage
                {
                    Action = "view.ui.chat"
                };
                jsonMessage.SetData(message);
                await AgentIPCClient.SendAsync(jsonMessage);
            }
        }
    }
}
