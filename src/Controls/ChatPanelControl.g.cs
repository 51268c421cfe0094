#pragma warning disable 1591

namespace DraviNia.Controls
{
    /// <summary>
    /// ChatPanelControl
    /// </summary>
    public sealed partial class ChatPanelControl : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        private partial class ChatPanelControl_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IChatPanelControl_Bindings
        {
            private void Update_ViewModel_SetBurnSecondsCommand(global::DraviNia.ViewModels.AsyncRelayCommand obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj36, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj37, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj38, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj39, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj40, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj41, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Command(obj42, obj, null);
                }
            }
            private void Update_ViewModel_StickerItems(global::System.Collections.Generic.IReadOnlyList<global::DraviNia.Models.StickerItem> obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_StickerPanelControl_Items(obj49, obj, null);
                }
            }
            private void Update_ViewModel_SendStickerCommand(global::DraviNia.ViewModels.AsyncRelayCommand obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_StickerPanelControl_StickerCommand(obj49, obj, null);
                }
            }
            private void Update_ViewModel_EmojiItems(global::System.Collections.Generic.IReadOnlyList<string> obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_EmojiPanelControl_Items(obj52, obj, null);
                }
            }
            private void Update_ViewModel_InsertEmojiCommand(global::DraviNia.ViewModels.AsyncRelayCommand obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_EmojiPanelControl_EmojiCommand(obj52, obj, null);
                }
            }
            private void Update_ViewModel_CurrentConversationCallIconGlyph(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj53, obj, null);
                }
            }
            private void Update_ViewModel_CurrentConversationCallBannerText(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj54, obj, null);
                }
            }
            private void Update_ViewModel_CurrentConversationCallBannerDetail(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj55, obj, null);
                }
            }
            private void Update_ViewModel_HasSelectedGroupNotice(global::System.Boolean obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj56, (global::Microsoft.UI.Xaml.Visibility) LookupConverter("BoolToVisibilityConverter").Convert((object) obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_ShouldShowMessageEmptyState(global::System.Boolean obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj58, (global::Microsoft.UI.Xaml.Visibility) LookupConverter("BoolToVisibilityConverter").Convert((object) obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_MessageEmptyText(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj63, obj, null);
                }
            }
            private void Update_MessageScrollPadding(global::Microsoft.UI.Xaml.Thickness obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Margin(obj64, obj);
                }
            }
            private void Update_ViewModel_FilteredMessages(global::DraviNia.ViewModels.ObservableRangeCollection<global::DraviNia.Models.ChatMessage> obj, int phase)
            {

                bindingsTracking.UpdateChildListeners_ViewModel_FilteredMessages(obj);

                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource(obj64, obj, null);
                }
            }
            private void Update_ViewModel_SelectedGroupNoticePreview(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj67, obj, null);
                }
            }
            private void Update_ViewModel_NormalConversationHeaderActionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj70, obj);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj72, obj);
                }
            }
            private void Update_ConversationDetailCommand(global::DraviNia.ViewModels.AsyncRelayCommand obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj72, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj78, obj, null);
                }
            }
            private void Update_ViewModel_GuestConversationActionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj73, obj);
                }
            }
            private void Update_ViewModel_SelectedConversationName(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj79, obj, null);
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_AvatarView_DisplayName(obj81, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationKind(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj80, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationInitial(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_AvatarView_Initials(obj81, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationAvatarColorKey(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_AvatarView_ColorKey(obj81, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationAvatarImage(global::Microsoft.UI.Xaml.Media.ImageSource obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_DraviNia_Controls_AvatarView_ProfilePicture(obj81, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationNormalAvatarVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj81, obj);
                }
            }
            private void Update_ViewModel_SelectedConversationSpecialAvatarBackground(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_Background(obj82, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationSpecialAvatarVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj82, obj);
                }
            }
            private void Update_ViewModel_SelectedConversationSpecialAvatarText(global::System.String obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj83, obj, null);
                }
            }
            private void Update_ViewModel_SelectedConversationSpecialAvatarForeground(global::Microsoft.UI.Xaml.Media.Brush obj, int phase)
            {
                if((phase & ((int)(1 << 0) | (int)(1 << 30) | (int)(1 << 31))) != 0)
                {
                    global::DraviNia.Controls.ChatPanelControl.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj83, obj, null);
                }
            }
            private void UpdateTwoWay_18_SelectedItem()
            {
                if (initialized)
                {

                    if (this.dataRoot != null && this.dataRoot.ViewModel != null)
                    {
                        this.dataRoot.ViewModel.SelectedMentionSuggestion = obj18.SelectedItem;
                    }
                }
            }
            private void UpdateTwoWay_19_Text()
            {
                if (initialized)
                {

                    if (this.dataRoot != null && this.dataRoot.ViewModel != null)
                    {
                        this.dataRoot.ViewModel.ComposerText = obj19.Text;
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private partial class ChatPanelControl_obj1_BindingsTracking
            {
                private global::System.WeakReference<ChatPanelControl.ChatPanelControl_obj1_Bindings> weakRefToBindingObj;

                public ChatPanelControl_obj1_BindingsTracking(ChatPanelControl.ChatPanelControl_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<ChatPanelControl.ChatPanelControl_obj1_Bindings>(obj);
                }

                public ChatPanelControl.ChatPanelControl_obj1_Bindings TryGetBindingObject()
                {
                    ChatPanelControl.ChatPanelControl_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_ViewModel(null);
                    UpdateChildListeners_ViewModel_MentionSuggestions(null);
                    UpdateChildListeners_ViewModel_SelectedMentionSuggestion(null);
                    UpdateChildListeners_ViewModel_FilteredMessages(null);
                }

                private global::DraviNia.ViewModels.ShellViewModel cache_ViewModel = null;

                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    ChatPanelControl.ChatPanelControl_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string eventPropertyName = e.PropertyName;
                        global::DraviNia.ViewModels.ShellViewModel sender_obj = sender as global::DraviNia.ViewModels.ShellViewModel;
                        if (string.IsNullOrEmpty(eventPropertyName))
                        {
                            if (sender_obj != null)
                            {
                                bindings.Update_ViewModel_IsConversationSelected(sender_obj.IsConversationSelected, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_MessageSelectionSummary(sender_obj.MessageSelectionSummary, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_IsMessageSelectionMode(sender_obj.IsMessageSelectionMode, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_ReplyTargetText(sender_obj.ReplyTargetText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_HasReplyTarget(sender_obj.HasReplyTarget, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_CurrentConversationCallBannerVisibility(sender_obj.CurrentConversationCallBannerVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_IsEmojiPanelOpen(sender_obj.IsEmojiPanelOpen, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_IsStickerPanelOpen(sender_obj.IsStickerPanelOpen, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_MentionSuggestions(sender_obj.MentionSuggestions, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedMentionSuggestion(sender_obj.SelectedMentionSuggestion, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_HasMentionSuggestions(sender_obj.HasMentionSuggestions, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_ComposerText(sender_obj.ComposerText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_CallActionVisibility(sender_obj.CallActionVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_CanTriggerMention(sender_obj.CanTriggerMention, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_HasBurnSeconds(sender_obj.HasBurnSeconds, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                bindings.Update_ViewModel_CurrentBurnLabel(sender_obj.CurrentBurnLabel, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_StickerItems(sender_obj.StickerItems, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_EmojiItems(sender_obj.EmojiItems, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_CurrentConversationCallIconGlyph(sender_obj.CurrentConversationCallIconGlyph, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_CurrentConversationCallBannerText(sender_obj.CurrentConversationCallBannerText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_CurrentConversationCallBannerDetail(sender_obj.CurrentConversationCallBannerDetail, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_HasSelectedGroupNotice(sender_obj.HasSelectedGroupNotice, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_ShouldShowMessageEmptyState(sender_obj.ShouldShowMessageEmptyState, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_MessageEmptyText(sender_obj.MessageEmptyText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_FilteredMessages(sender_obj.FilteredMessages, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedGroupNoticePreview(sender_obj.SelectedGroupNoticePreview, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_NormalConversationHeaderActionVisibility(sender_obj.NormalConversationHeaderActionVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_GuestConversationActionVisibility(sender_obj.GuestConversationActionVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationName(sender_obj.SelectedConversationName, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationKind(sender_obj.SelectedConversationKind, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationInitial(sender_obj.SelectedConversationInitial, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationAvatarColorKey(sender_obj.SelectedConversationAvatarColorKey, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationAvatarImage(sender_obj.SelectedConversationAvatarImage, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationNormalAvatarVisibility(sender_obj.SelectedConversationNormalAvatarVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationSpecialAvatarBackground(sender_obj.SelectedConversationSpecialAvatarBackground, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationSpecialAvatarVisibility(sender_obj.SelectedConversationSpecialAvatarVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationSpecialAvatarText(sender_obj.SelectedConversationSpecialAvatarText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);

                                bindings.Update_ViewModel_SelectedConversationSpecialAvatarForeground(sender_obj.SelectedConversationSpecialAvatarForeground, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (eventPropertyName)
                            {
                                case "IsConversationSelected":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_IsConversationSelected(sender_obj.IsConversationSelected, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "MessageSelectionSummary":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_MessageSelectionSummary(sender_obj.MessageSelectionSummary, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "IsMessageSelectionMode":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_IsMessageSelectionMode(sender_obj.IsMessageSelectionMode, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "ReplyTargetText":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_ReplyTargetText(sender_obj.ReplyTargetText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "HasReplyTarget":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_HasReplyTarget(sender_obj.HasReplyTarget, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CurrentConversationCallBannerVisibility":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CurrentConversationCallBannerVisibility(sender_obj.CurrentConversationCallBannerVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "IsEmojiPanelOpen":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_IsEmojiPanelOpen(sender_obj.IsEmojiPanelOpen, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "IsStickerPanelOpen":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_IsStickerPanelOpen(sender_obj.IsStickerPanelOpen, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "MentionSuggestions":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_MentionSuggestions(sender_obj.MentionSuggestions, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedMentionSuggestion":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedMentionSuggestion(sender_obj.SelectedMentionSuggestion, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "HasMentionSuggestions":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_HasMentionSuggestions(sender_obj.HasMentionSuggestions, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "ComposerText":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_ComposerText(sender_obj.ComposerText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CallActionVisibility":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CallActionVisibility(sender_obj.CallActionVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CanTriggerMention":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CanTriggerMention(sender_obj.CanTriggerMention, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "HasBurnSeconds":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_HasBurnSeconds(sender_obj.HasBurnSeconds, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CurrentBurnLabel":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CurrentBurnLabel(sender_obj.CurrentBurnLabel, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "StickerItems":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_StickerItems(sender_obj.StickerItems, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "EmojiItems":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_EmojiItems(sender_obj.EmojiItems, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CurrentConversationCallIconGlyph":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CurrentConversationCallIconGlyph(sender_obj.CurrentConversationCallIconGlyph, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CurrentConversationCallBannerText":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CurrentConversationCallBannerText(sender_obj.CurrentConversationCallBannerText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "CurrentConversationCallBannerDetail":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_CurrentConversationCallBannerDetail(sender_obj.CurrentConversationCallBannerDetail, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "HasSelectedGroupNotice":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_HasSelectedGroupNotice(sender_obj.HasSelectedGroupNotice, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "ShouldShowMessageEmptyState":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_ShouldShowMessageEmptyState(sender_obj.ShouldShowMessageEmptyState, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "MessageEmptyText":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_MessageEmptyText(sender_obj.MessageEmptyText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "FilteredMessages":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_FilteredMessages(sender_obj.FilteredMessages, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedGroupNoticePreview":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedGroupNoticePreview(sender_obj.SelectedGroupNoticePreview, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "NormalConversationHeaderActionVisibility":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_NormalConversationHeaderActionVisibility(sender_obj.NormalConversationHeaderActionVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "GuestConversationActionVisibility":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_GuestConversationActionVisibility(sender_obj.GuestConversationActionVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationName":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationName(sender_obj.SelectedConversationName, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationKind":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationKind(sender_obj.SelectedConversationKind, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationInitial":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationInitial(sender_obj.SelectedConversationInitial, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationAvatarColorKey":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationAvatarColorKey(sender_obj.SelectedConversationAvatarColorKey, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationAvatarImage":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationAvatarImage(sender_obj.SelectedConversationAvatarImage, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationNormalAvatarVisibility":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationNormalAvatarVisibility(sender_obj.SelectedConversationNormalAvatarVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationSpecialAvatarBackground":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationSpecialAvatarBackground(sender_obj.SelectedConversationSpecialAvatarBackground, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationSpecialAvatarVisibility":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationSpecialAvatarVisibility(sender_obj.SelectedConversationSpecialAvatarVisibility, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationSpecialAvatarText":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationSpecialAvatarText(sender_obj.SelectedConversationSpecialAvatarText, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedConversationSpecialAvatarForeground":
                                    if (sender_obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedConversationSpecialAvatarForeground(sender_obj.SelectedConversationSpecialAvatarForeground, (int)ChatPanelControl_obj1_Bindings.DATA_CHANGED);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                public void UpdateChildListeners_ViewModel(global::DraviNia.ViewModels.ShellViewModel obj)
                {
                    if (obj != cache_ViewModel)
                    {
                        if (cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }

                private global::System.Collections.ObjectModel.ObservableCollection<global::DraviNia.Models.GroupMemberItem> cache_ViewModel_MentionSuggestions = null;

                public void PropertyChanged_ViewModel_MentionSuggestions(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    ChatPanelControl.ChatPanelControl_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string eventPropertyName = e.PropertyName;
                        if (string.IsNullOrEmpty(eventPropertyName))
                        {
                        }
                        else
                        {
                            switch (eventPropertyName)
                            {
                                default:
                                    break;
                            }
                        }
                    }
                }

                public void CollectionChanged_ViewModel_MentionSuggestions(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    ChatPanelControl.ChatPanelControl_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        switch(e.Action)
                        {
                        case global::System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                            break;
                        case global::System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                            break;
                        case global::System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                            break;
                        case global::System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                            break;
                        case global::System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                            break;
                        }
                    }
                }

                public void UpdateChildListeners_ViewModel_MentionSuggestions(global::System.Collections.ObjectModel.ObservableCollection<global::DraviNia.Models.GroupMemberItem> obj)
                {
                    if (obj != cache_ViewModel_MentionSuggestions)
                    {
                        if (cache_ViewModel_MentionSuggestions != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_MentionSuggestions).PropertyChanged -= PropertyChanged_ViewModel_MentionSuggestions;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_MentionSuggestions).CollectionChanged -= CollectionChanged_ViewModel_MentionSuggestions;
                            cache_ViewModel_MentionSuggestions = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel_MentionSuggestions = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel_MentionSuggestions;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += CollectionChanged_ViewModel_MentionSuggestions;
                        }
                    }
                }

                private global::DraviNia.Models.GroupMemberItem cache_ViewModel_SelectedMentionSuggestion = null;

                public void PropertyChanged_ViewModel_SelectedMentionSuggestion(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    ChatPanelControl.ChatPanelControl_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string eventPropertyName = e.PropertyName;
                        if (string.IsNullOrEmpty(eventPropertyName))
                        {
                        }
                        else
                        {
                            switch (eventPropertyName)
                            {
                                default:
                                    break;
                            }
                        }
                    }
                }

                private global::DraviNia.ViewModels.ObservableRangeCollection<global::DraviNia.Models.ChatMessage> cache_ViewModel_FilteredMessages = null;
            }
        }
    }
}

#pragma warning restore 1591
