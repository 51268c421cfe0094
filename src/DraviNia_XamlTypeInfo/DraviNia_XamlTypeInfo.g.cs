#pragma warning disable 1591

namespace DraviNia.DraviNia_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_115_FriendRequestListItemControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.FriendRequestListItemControl).TypeHandle);
        }
        private void StaticInitializer_116_FriendRequestItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Models.FriendRequestItem).TypeHandle);
        }
        private void StaticInitializer_117_FriendRequestsDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.FriendRequestsDialog).TypeHandle);
        }
        private void StaticInitializer_118_FriendRequestsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.FriendRequestsViewModel).TypeHandle);
        }
        private void StaticInitializer_119_GlobalSearchResultItemControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GlobalSearchResultItemControl).TypeHandle);
        }
        private void StaticInitializer_120_GlobalSearchResultItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.GlobalSearchResultItem).TypeHandle);
        }
        private void StaticInitializer_121_GlobalSearchDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GlobalSearchDialog).TypeHandle);
        }
        private void StaticInitializer_122_GlobalSearchViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.GlobalSearchViewModel).TypeHandle);
        }
        private void StaticInitializer_123_GroupAvatarDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GroupAvatarDialog).TypeHandle);
        }
        private void StaticInitializer_124_GroupAvatarViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.GroupAvatarViewModel).TypeHandle);
        }
        private void StaticInitializer_125_GroupMemberListItemControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GroupMemberListItemControl).TypeHandle);
        }
        private void StaticInitializer_127_GroupDetailDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GroupDetailDialog).TypeHandle);
        }
        private void StaticInitializer_128_GroupDetailViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.GroupDetailViewModel).TypeHandle);
        }
        private void StaticInitializer_129_GroupListPanelControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GroupListPanelControl).TypeHandle);
        }
        private void StaticInitializer_130_GroupManageMembersDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.GroupManageMembersDialog).TypeHandle);
        }
        private void StaticInitializer_131_InviteGroupMembersDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.InviteGroupMembersDialog).TypeHandle);
        }
        private void StaticInitializer_132_InviteGroupMembersViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.InviteGroupMembersViewModel).TypeHandle);
        }
        private void StaticInitializer_133_PrivacySettingsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.PrivacySettingsControl).TypeHandle);
        }
        private void StaticInitializer_134_PrivacySettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.PrivacySettingsViewModel).TypeHandle);
        }
        private void StaticInitializer_135_PrivateChatDetailControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.PrivateChatDetailControl).TypeHandle);
        }
        private void StaticInitializer_136_ProfileSettingsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.ProfileSettingsControl).TypeHandle);
        }
        private void StaticInitializer_137_ProfileSettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.ProfileSettingsViewModel).TypeHandle);
        }
        private void StaticInitializer_138_QrCodeDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.QrCodeDialog).TypeHandle);
        }
        private void StaticInitializer_139_QrCodeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.QrCodeViewModel).TypeHandle);
        }
        private void StaticInitializer_140_RegisterDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.RegisterDialog).TypeHandle);
        }
        private void StaticInitializer_141_RegisterViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.RegisterViewModel).TypeHandle);
        }
        private void StaticInitializer_142_SelectableGroupMemberListItemControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.SelectableGroupMemberListItemControl).TypeHandle);
        }
        private void StaticInitializer_143_SelectableGroupMemberItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.SelectableGroupMemberItem).TypeHandle);
        }
        private void StaticInitializer_144_RemoveGroupMembersDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.RemoveGroupMembersDialog).TypeHandle);
        }
        private void StaticInitializer_145_RemoveGroupMembersViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.RemoveGroupMembersViewModel).TypeHandle);
        }
        private void StaticInitializer_146_SelectableFriendListItemControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.SelectableFriendListItemControl).TypeHandle);
        }
        private void StaticInitializer_147_SelectableFriendItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.SelectableFriendItem).TypeHandle);
        }
        private void StaticInitializer_148_SettingsPanelControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.SettingsPanelControl).TypeHandle);
        }
        private void StaticInitializer_149_ShellFooterControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.ShellFooterControl).TypeHandle);
        }
        private void StaticInitializer_150_StickerTileControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.StickerTileControl).TypeHandle);
        }
        private void StaticInitializer_151_SystemNotificationCardControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.SystemNotificationCardControl).TypeHandle);
        }
        private void StaticInitializer_152_SystemNotificationItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Models.SystemNotificationItem).TypeHandle);
        }
        private void StaticInitializer_153_SystemNotificationsPanelControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.SystemNotificationsPanelControl).TypeHandle);
        }
        private void StaticInitializer_154_TrayPreviewControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Controls.TrayPreviewControl).TypeHandle);
        }
        private void StaticInitializer_155_TrayPreviewViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.TrayPreviewViewModel).TypeHandle);
        }
        private void StaticInitializer_156_LoginView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Views.LoginView).TypeHandle);
        }
        private void StaticInitializer_157_LoginViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.LoginViewModel).TypeHandle);
        }
        private void StaticInitializer_158_ShellView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Views.ShellView).TypeHandle);
        }
        private void StaticInitializer_159_MainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.MainWindow).TypeHandle);
        }
        private void StaticInitializer_161_CallWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Views.CallWindow).TypeHandle);
        }
        private void StaticInitializer_162_ImageEditorWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Views.ImageEditorWindow).TypeHandle);
        }
        private void StaticInitializer_163_NavigationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationView).TypeHandle);
        }
        private void StaticInitializer_164_NavigationViewPaneDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode).TypeHandle);
        }
        private void StaticInitializer_165_NavigationViewBackButtonVisible()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible).TypeHandle);
        }
        private void StaticInitializer_168_NavigationViewDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode).TypeHandle);
        }
        private void StaticInitializer_170_NavigationViewOverflowLabelMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode).TypeHandle);
        }
        private void StaticInitializer_171_NavigationViewSelectionFollowsFocus()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus).TypeHandle);
        }
        private void StaticInitializer_172_NavigationViewShoulderNavigationEnabled()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled).TypeHandle);
        }
        private void StaticInitializer_173_NavigationViewTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_174_NavigationViewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem).TypeHandle);
        }
        private void StaticInitializer_175_NavigationViewItemBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase).TypeHandle);
        }
        private void StaticInitializer_177_TrayMessageListWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Views.TrayMessageListWindow).TypeHandle);
        }
        private void StaticInitializer_178_TrayMessageListViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.ViewModels.TrayMessageListViewModel).TypeHandle);
        }
        private void StaticInitializer_179_TrayPreviewWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DraviNia.Views.TrayPreviewWindow).TypeHandle);
        }
        private void StaticInitializer_180_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }
        private void StaticInitializer_181_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }
        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            global::System.Collections.Generic.IDictionary<object,object> collection = (global::System.Collections.Generic.IDictionary<object,object>)instance;
            object key0 = (object)key;
            object value0 = (object)item;
            collection.Add(key0, value0);
        }
        private void VectorAdd_51_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::DraviNia.Controls.StickerPackGroup> collection = (global::System.Collections.Generic.ICollection<global::DraviNia.Controls.StickerPackGroup>)instance;
            global::DraviNia.Controls.StickerPackGroup obj0 = (global::DraviNia.Controls.StickerPackGroup)item;
            collection.Add(obj0);
        }
        private void VectorAdd_52_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::DraviNia.Controls.StickerPackGroup> collection = (global::System.Collections.Generic.ICollection<global::DraviNia.Controls.StickerPackGroup>)instance;
            global::DraviNia.Controls.StickerPackGroup obj0 = (global::DraviNia.Controls.StickerPackGroup)item;
            collection.Add(obj0);
        }
        private void VectorAdd_55_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::DraviNia.Models.StickerItem> collection = (global::System.Collections.Generic.ICollection<global::DraviNia.Models.StickerItem>)instance;
            global::DraviNia.Models.StickerItem obj0 = (global::DraviNia.Models.StickerItem)item;
            collection.Add(obj0);
        }
        private void VectorAdd_56_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::DraviNia.Models.StickerItem> collection = (global::System.Collections.Generic.ICollection<global::DraviNia.Models.StickerItem>)instance;
            global::DraviNia.Models.StickerItem obj0 = (global::DraviNia.Models.StickerItem)item;
            collection.Add(obj0);
        }
        private void VectorAdd_61_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::DraviNia.Controls.EmojiGroup> collection = (global::System.Collections.Generic.ICollection<global::DraviNia.Controls.EmojiGroup>)instance;
            global::DraviNia.Controls.EmojiGroup obj0 = (global::DraviNia.Controls.EmojiGroup)item;
            collection.Add(obj0);
        }
        private void VectorAdd_62_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::DraviNia.Controls.EmojiGroup> collection = (global::System.Collections.Generic.ICollection<global::DraviNia.Controls.EmojiGroup>)instance;
            global::DraviNia.Controls.EmojiGroup obj0 = (global::DraviNia.Controls.EmojiGroup)item;
            collection.Add(obj0);
        }
        private void VectorAdd_65_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<string> collection = (global::System.Collections.Generic.ICollection<string>)instance;
            string obj0 = (string)item;
            collection.Add(obj0);
        }
        private void VectorAdd_66_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<string> collection = (global::System.Collections.Generic.ICollection<string>)instance;
            string obj0 = (string)item;
            collection.Add(obj0);
        }
        private void VectorAdd_96_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<object> collection = (global::System.Collections.Generic.ICollection<object>)instance;
            object obj0 = (object)item;
            collection.Add(obj0);
        }
        private void VectorAdd_181_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            global::Microsoft.UI.Xaml.Controls.TreeViewNode obj0 = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(obj0);
        }
    }
}
