namespace DraviNia.Controls {
    public sealed partial class MessageSelectionBarControl : global::Microsoft.UI.Xaml.Controls.UserControl {

        // ── Bindable properties ──
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty SummaryProperty =
            global::Microsoft.UI.Xaml.DependencyProperty.Register("Summary", typeof(string), typeof(MessageSelectionBarControl), new global::Microsoft.UI.Xaml.PropertyMetadata(""));

        /// <summary>
        /// Registered as a dependency property so the OneWay x:Bind refreshes the text whenever the
        /// host changes it. The "" default keeps the text from starting as null.
        /// </summary>
        public string Summary {
            get { return (string)GetValue(SummaryProperty); }
            set { SetValue(SummaryProperty, value); }
        }

        /// <summary>
        /// Defaults to null, which leaves the button clickable but doing nothing. Once a command is
        /// set, its CanExecute decides whether the button is enabled.
        /// </summary>
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty CancelCommandProperty =
            global::Microsoft.UI.Xaml.DependencyProperty.Register("CancelCommand", typeof(global::System.Windows.Input.ICommand), typeof(MessageSelectionBarControl), new global::Microsoft.UI.Xaml.PropertyMetadata(null));

        /// <summary>
        /// Keep these accessors to GetValue and SetValue only, because bindings set the value
        /// through SetValue and skip them.
        /// </summary>
        public global::System.Windows.Input.ICommand CancelCommand {
            get { return (global::System.Windows.Input.ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly global::Microsoft.UI.Xaml.DependencyProperty DeleteCommandProperty =
            global::Microsoft.UI.Xaml.DependencyProperty.Register("DeleteCommand", typeof(global::System.Windows.Input.ICommand), typeof(MessageSelectionBarControl), new global::Microsoft.UI.Xaml.PropertyMetadata(null));

        public global::System.Windows.Input.ICommand DeleteCommand {
            get { return (global::System.Windows.Input.ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public static readonly global::Microsoft.UI.Xaml.DependencyProperty ForwardCommandProperty =
            global::Microsoft.UI.Xaml.DependencyProperty.Register("ForwardCommand", typeof(global::System.Windows.Input.ICommand), typeof(MessageSelectionBarControl), new global::Microsoft.UI.Xaml.PropertyMetadata(null));

        public global::System.Windows.Input.ICommand ForwardCommand {
            get { return (global::System.Windows.Input.ICommand)GetValue(ForwardCommandProperty); }
            set { SetValue(ForwardCommandProperty, value); }
        }

        public MessageSelectionBarControl() {
            // Builds the text block and buttons and wires up the x:Bind bindings.
            InitializeComponent();
        }
    }
}
