using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VeltaLio.WPF.CustomControls
{
    /// <summary>
    /// List of chat messages. While it holds no message it shows ErrorText and a button labelled
    /// StartButtonText that raises StartChat (template in Themes/Generic.xaml).
    /// </summary>
    [TemplatePart(Name = "PART_StartButton", Type = typeof(ButtonBase))]
    public class ChatListBox : ListBox
    {
        public static readonly DependencyProperty ErrorTextProperty =
            DependencyProperty.Register(nameof(ErrorText), typeof(string), typeof(ChatListBox));

        public static readonly DependencyProperty StartButtonTextProperty =
            DependencyProperty.Register(nameof(StartButtonText), typeof(string), typeof(ChatListBox));

        private ButtonBase startButton;

        public event EventHandler StartChat;

        static ChatListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChatListBox), new FrameworkPropertyMetadata(typeof(ChatListBox)));
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public string StartButtonText
        {
            get => (string)GetValue(StartButtonTextProperty);
            set => SetValue(StartButtonTextProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (startButton != null)
            {
                startButton.Click -= StartButton_Click;
            }
            startButton = GetTemplateChild("PART_StartButton") as ButtonBase;
            if (startButton != null)
            {
                startButton.Click += StartButton_Click;
            }
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            StartChat?.Invoke(this, EventArgs.Empty);
        }
    }
}
