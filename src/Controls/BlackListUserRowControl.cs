/*
 * Shows one blocked friend as a row and keeps its compiled bindings current by refreshing them
 * whenever the bound item raises PropertyChanged. Setting Friend moves that handler from the old
 * item to the new one. Loaded re-attaches it and, if no unblock command was given, takes one from
 * an enclosing BlackListDialog's view model. Unloaded detaches it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using DraviNia.ViewModels;

namespace DraviNia.Controls
{
    public sealed partial class BlackListUserRowControl : UserControl
    {
        public static readonly DependencyProperty FriendProperty =
            DependencyProperty.Register(nameof(Friend), typeof(BlockedFriendListItem), typeof(BlackListUserRowControl),
                new PropertyMetadata(null, OnFriendChanged));

        public static readonly DependencyProperty UnblockCommandProperty =
            DependencyProperty.Register(nameof(UnblockCommand), typeof(System.Windows.Input.ICommand), typeof(BlackListUserRowControl),
                new PropertyMetadata(null));

        public BlockedFriendListItem Friend
        {
            get => (BlockedFriendListItem)GetValue(FriendProperty);
            set => SetValue(FriendProperty, value);
        }

        public System.Windows.Input.ICommand UnblockCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(UnblockCommandProperty);
            set => SetValue(UnblockCommandProperty, value);
        }

        public BlackListUserRowControl()
        {
            InitializeComponent();
            Loaded += BlackListUserRowControl_Loaded;
            Unloaded += BlackListUserRowControl_Unloaded;
        }

        private static void OnFriendChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (BlackListUserRowControl)d;
            // Detaching from the replaced item stops its later changes from refreshing this row.
            if (e.OldValue is BlockedFriendListItem oldFriend)
                oldFriend.PropertyChanged -= control.Friend_PropertyChanged;

            if (e.NewValue is BlockedFriendListItem newFriend)
                newFriend.PropertyChanged += control.Friend_PropertyChanged;

            // Refreshes the bindings so the row shows the new item at once, including when Friend
            // becomes null.
            control.Bindings.Update();
        }

        private void BlackListUserRowControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A row not given an unblock command uses the command of the blacklist it sits in.
            for (DependencyObject element = this; UnblockCommand == null && element != null; element = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(element))
                if (element is BlackListDialog dialog)
                    UnblockCommand = dialog.ViewModel.UnblockCommand;

            if (Friend != null)
            {
                // Removing before adding keeps a single subscription when Loaded runs again after
                // an unload, since removing an unattached handler does nothing.
                Friend.PropertyChanged -= Friend_PropertyChanged;
                Friend.PropertyChanged += Friend_PropertyChanged;
            }
        }

        private void BlackListUserRowControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // While attached, the item's event holds a reference to this control, so an unloaded
            // row would otherwise keep refreshing.
            if (Friend != null)
                Friend.PropertyChanged -= Friend_PropertyChanged;
        }

        private void Friend_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change, whatever its name, re-evaluates every binding in the row.
            Bindings.Update();
        }
    }
}
