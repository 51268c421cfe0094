/*
 * A WinUI bar control that exposes a summary text and three command slots (cancel, delete and
 * forward) as dependency properties, so a host page can set or bind them. It keeps no fields of
 * its own: every value lives in the dependency property system.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DraviNia.Controls {
    public sealed partial class MessageSelectionBarControl : UserControl {

        // ── Bindable properties ──
        public static readonly DependencyProperty SummaryProperty =
            DependencyProperty.Register(nameof(Summary), typeof(string), typeof(MessageSelectionBarControl), new PropertyMetadata(""));

        /// <summary>
        /// Reads through GetValue, so it returns the registered default of an empty string until
        /// something is assigned. A null set explicitly comes back as null.
        /// </summary>
        public string Summary {
            get { return (string)GetValue(SummaryProperty); }
            set { SetValue(SummaryProperty, value); }
        }

        /// <summary>
        /// Like the delete and forward commands, this one defaults to null until the host supplies
        /// one.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(MessageSelectionBarControl), new PropertyMetadata(null));

        public ICommand CancelCommand {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly DependencyProperty DeleteCommandProperty =
            DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(MessageSelectionBarControl), new PropertyMetadata(null));

        public ICommand DeleteCommand {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public static readonly DependencyProperty ForwardCommandProperty =
            DependencyProperty.Register(nameof(ForwardCommand), typeof(ICommand), typeof(MessageSelectionBarControl), new PropertyMetadata(null));

        public ICommand ForwardCommand {
            get { return (ICommand)GetValue(ForwardCommandProperty); }
            set { SetValue(ForwardCommandProperty, value); }
        }

        public MessageSelectionBarControl() {
            // Loads the control's markup; its parts do not exist until this call returns.
            InitializeComponent();
        }
    }
}
