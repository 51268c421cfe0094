/*
 * Turns an integer position in the provider's parallel _typeNameTable and _typeTable into an
 * IXamlType that describes that type to WinUI XAML. A type that needs only a name and a runtime
 * Type is wrapped in a plain XamlSystemBaseType. Every other type becomes a XamlUserType that
 * holds this provider and resolves its base by dotted name through GetXamlTypeByName; it then
 * receives delegates, member names, enum name-value pairs and flags. Each case stores its object
 * in xamlType and breaks, and the single return hands it back, or null for a position without a
 * case. The numeral in each Activate_, StaticInitializer_, VectorAdd_ and MapAdd_ name equals its
 * case.
 */
namespace DraviNia.DraviNia_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Takes a position that must be valid for both _typeNameTable and _typeTable. Each matched
        /// case builds its object with new, and nothing in this method remembers an earlier result,
        /// so two calls with the same index give two distinct objects unless the caller keeps the
        /// first one. The return type is the WinUI markup interface IXamlType, and every branch
        /// meets it through the XamlSystemBaseType variable.
        /// </summary>
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex) 
        {
            // Declared as XamlSystemBaseType, yet most branches below assign a XamlUserType to it;
            // C# allows that only if XamlUserType derives from XamlSystemBaseType. It starts as
            // null. The switch has no default branch, so if the table reads succeed for an index
            // with no case label, such as 182, the method returns null.
            global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType xamlType = null;
            // Both tables are read with the same number before the switch runs, so they must stay
            // parallel: the name at position n, the Type at position n and the case labelled n all
            // describe one type. Inserting a type into one table without shifting the other and
            // renumbering the cases would pair a name with the wrong Type and the wrong delegates.
            var typeName = _typeNameTable[typeIndex];
            var type = _typeTable[typeIndex];
            // The case labels run from 0 to 181 with no gaps, matching the table positions one for
            // one. The comment inside each case is only a label; the name and Type actually used
            // come from the two table reads above, and the case adds only what it sets on the
            // object.
            switch (typeIndex)
            {
			// This entry is for the XamlControlsResources type. Its base is requested as
			// 'Microsoft.UI.Xaml.ResourceDictionary' and is resolved while this entry is still
			// being built. None of the base strings in this switch carry a global:: prefix, unlike
			// the type comments, so a new base string should follow the same unprefixed dotted
			// form.
			case 0:
            {
                // global::Microsoft.UI.Xaml.XamlControlsResources
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                // The Activator delegate wraps Activate_0_XamlControlsResources and gives this
                // entry a way to create instances. Entries that get no such assignment, such as
                // the view models and most dialogs further down, carry no activator from this
                // method.
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_0_XamlControlsResources);
                // Two assignments share this line. DictionaryAdd, wired to
                // MapAdd_0_XamlControlsResources, is set in no other case of this switch. That
                // makes this the one entry with a keyed add callback; the collection entries get
                // CollectionAdd instead.
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_0_XamlControlsResources); xamlTypeInfo.DictionaryAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToDictionary(MapAdd_0_XamlControlsResources);
                // Only one member name is listed here. AddMemberName takes the bare property name,
                // whereas SetContentPropertyName in the InfoBar, ItemsRepeater and TabView cases
                // takes a type-qualified one.
                xamlTypeInfo.AddMemberName("UseCompactResources");
                // Every branch ends by storing its object in xamlType before break. A branch that
                // skipped this step would make the method return null for an index that does have
                // a case.
                xamlType = xamlTypeInfo;
            }
            break;
			// Cases 1, 2 and 3 take the simplest path. Each builds a XamlSystemBaseType from just
			// the table name and Type, with no provider reference, no base type, no delegates and
			// no member list.
			case 1:
            {
                // global::System.Boolean
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 2:
            {
                // global::System.Double
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 3:
            {
                // global::System.String
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// This entry is for the app's BoolToVisibilityConverter. Its base is requested as
			// plain 'Object', not 'System.Object', while the enum entries ask for 'System.Enum'
			// and 'System.ValueType'. Each spelling must match what GetXamlTypeByName is given
			// elsewhere, so changing one means checking that the lookup still accepts the new
			// string.
			case 4:
            {
                // global::DraviNia.Converters.BoolToVisibilityConverter
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                // Activate_4_BoolToVisibilityConverter lets this converter be created from the
                // metadata. No member names are added, so this entry lists no properties at all,
                // unlike the UserControl entries that follow.
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_4_BoolToVisibilityConverter);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_4_BoolToVisibilityConverter);
                // In this switch SetIsLocalType is called only on entries for the app's own
                // DraviNia types. The framework and System entries, from InfoBar to IList`1, never
                // receive it.
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// This entry is for InfoBar, with base Control. It is one of the three entries in this
			// switch, with ItemsRepeater and TabView, that name a content property.
			case 5:
            {
                // global::Microsoft.UI.Xaml.Controls.InfoBar
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                // The activator and the static initializer are set by separate assignments, so an
                // entry can have either one without the other. The view-model cases show static
                // initializers with no activator.
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_5_InfoBar);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_5_InfoBar);
// The content property is given as type-qualified text, while the matching member is added next as
// bare 'Content'. The part after the last dot equals one of the listed member names, and a rename
// should keep the two strings in step because the compiler does not check either one.
xamlTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                // Fourteen member names follow. One of them is TemplateSettings, whose own type is
                // built in case 16 as a return-type stub with no activator.
                xamlTypeInfo.AddMemberName("Content");
                xamlTypeInfo.AddMemberName("IsOpen");
                xamlTypeInfo.AddMemberName("Message");
                xamlTypeInfo.AddMemberName("ActionButton");
                xamlTypeInfo.AddMemberName("CloseButtonCommand");
                xamlTypeInfo.AddMemberName("CloseButtonCommandParameter");
                xamlTypeInfo.AddMemberName("CloseButtonStyle");
                xamlTypeInfo.AddMemberName("ContentTemplate");
                xamlTypeInfo.AddMemberName("IconSource");
                xamlTypeInfo.AddMemberName("IsClosable");
                xamlTypeInfo.AddMemberName("IsIconVisible");
                // The Severity member's enum has its own entry in case 13, where each accepted
                // name is paired with an InfoBarSeverity value.
                xamlTypeInfo.AddMemberName("Severity");
                xamlTypeInfo.AddMemberName("TemplateSettings");
                xamlTypeInfo.AddMemberName("Title");
                xamlType = xamlTypeInfo;
            }
            break;
			// Case 6 carries no type label; what it describes is whatever _typeNameTable[6] and
			// _typeTable[6] hold, wrapped with nothing added, the same treatment given to cases
			// 10, 17, 19, 22, 25, 29, 58, 68, 78, 99, 126, 166 and 169.
			case 6:
            {
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 7:
            {
                // global::Microsoft.UI.Xaml.Controls.IconSource
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// The IconSource type appears as a member on the InfoBar entry and later on InfoBadge
			// and TabViewItem. Its own entry is a plain system wrapper with no base and no
			// delegates.
			case 8:
            {
                // global::Microsoft.UI.Xaml.Style
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// The ICommand entry is a XamlUserType built with a null base, like the other
			// interface entries in cases 48, 54, 64, 77, 96 and 181. It gets a static initializer
			// but no activator, so it can describe command-typed members without being creatable
			// from this metadata.
			case 9:
            {
                // global::System.Windows.Input.ICommand
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_9_ICommand);
// In this switch SetIsReturnTypeStub is called only on entries that get no Activator. These
// include this interface, the template-settings types, the value types, the collection interfaces
// and every view model.
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// Case 10 has no type label and builds the same bare wrapper as case 6; only the table
			// entries at position 10 tell which type it stands for.
			case 10:
            {
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 11:
            {
                // global::Microsoft.UI.Xaml.ResourceDictionary
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 12:
            {
                // global::System.Object
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// Enum entries like this one use a XamlUserType whose base is requested as
			// 'System.Enum', which is built in case 14. They get a static initializer and a list
			// of name-value pairs but no activator and no member names.
			case 13:
            {
                // global::Microsoft.UI.Xaml.Controls.InfoBarSeverity
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_13_InfoBarSeverity);
// Each AddEnumValue call pairs a name string with the value it spells, for example 'Warning' with
// InfoBarSeverity.Warning. The four strings are plain text written beside the enum members, so
// adding or renaming a member of the enum needs a matching call here for the pairing to include
// it.
xamlTypeInfo.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                xamlTypeInfo.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                xamlTypeInfo.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                xamlTypeInfo.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                xamlType = xamlTypeInfo;
            }
            break;
			// System.Enum is built as a XamlUserType whose base is 'System.ValueType' (case 15),
			// and that entry in turn asks for 'Object'. Every enum entry in this switch therefore
			// heads a chain resolved by name: Enum, then ValueType, then Object.
			case 14:
            {
                // global::System.Enum
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_14_Enum);
xamlType = xamlTypeInfo;
            }
            break;
			// ValueType is also the base requested by the GridLength, Thickness and CornerRadius
			// entries in cases 79 to 81. It carries a static initializer and nothing else.
			case 15:
            {
                // global::System.ValueType
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_15_ValueType);
xamlType = xamlTypeInfo;
            }
            break;
			// The template-settings types share one shape: InfoBar's here, then ProgressBar's,
			// ProgressRing's, InfoBadge's, TabViewItem's and NavigationView's later. Each is based
			// on DependencyObject, gets no activator and is flagged as a return-type stub.
			case 16:
            {
                // global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_16_InfoBarTemplateSettings);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// Case 17 builds the same bare wrapper from its table entries, with no delegates or
			// members.
			case 17:
            {
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// ProgressBar's base is requested as
			// 'Microsoft.UI.Xaml.Controls.Primitives.RangeBase'. That is the only base string in
			// this switch that comes from the Primitives namespace.
			case 18:
            {
                // global::Microsoft.UI.Xaml.Controls.ProgressBar
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_18_ProgressBar);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_18_ProgressBar);
                // Four member names are listed. IsIndeterminate and TemplateSettings also appear
                // on the ProgressRing entry, but each entry builds its own list, so the shared
                // names are added separately in both.
                xamlTypeInfo.AddMemberName("IsIndeterminate");
                xamlTypeInfo.AddMemberName("ShowError");
                xamlTypeInfo.AddMemberName("ShowPaused");
                xamlTypeInfo.AddMemberName("TemplateSettings");
                xamlType = xamlTypeInfo;
            }
            break;
			case 19:
            {
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 20:
            {
                // global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_20_ProgressBarTemplateSettings);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ProgressRing is based on Control, not RangeBase. Its Maximum, Minimum and Value
			// names are added directly here, while the ProgressBar entry, whose base is RangeBase,
			// adds none of them.
			case 21:
            {
                // global::Microsoft.UI.Xaml.Controls.ProgressRing
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_21_ProgressRing);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_21_ProgressRing);
                xamlTypeInfo.AddMemberName("IsActive");
                xamlTypeInfo.AddMemberName("IsIndeterminate");
                xamlTypeInfo.AddMemberName("Maximum");
                xamlTypeInfo.AddMemberName("Minimum");
                xamlTypeInfo.AddMemberName("TemplateSettings");
                xamlTypeInfo.AddMemberName("Value");
                xamlType = xamlTypeInfo;
            }
            break;
			// Case 22 is another bare wrapper whose type is known only from its table position.
			case 22:
            {
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 23:
            {
                // global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_23_ProgressRingTemplateSettings);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// This is the first of the app's UserControl entries. It has the base
			// 'Microsoft.UI.Xaml.Controls.UserControl', an activator, a static initializer, a
			// ViewModel member and the local flag. Most later control cases follow the same shape
			// and differ only in their member lists and in whether they get an activator.
			case 24:
            {
                // global::DraviNia.Controls.AboutSettingsControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_24_AboutSettingsControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_24_AboutSettingsControl);
                // The type of the ViewModel member, AboutSettingsViewModel, is built two cases
                // later as a return-type stub with no activator. The control can be created from
                // this metadata; the view model cannot.
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 25:
            {
                // Case 25 is a bare wrapper like case 22; nothing in the case itself names its
                // type.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// View-model entries name 'DraviNia.ViewModels.ObservableObject' as their base, which
			// is built in case 27. They are both local and flagged as return-type stubs, and none
			// of them gets an Activator in this switch.
			case 26:
            {
                // global::DraviNia.ViewModels.AboutSettingsViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_26_AboutSettingsViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// The shared view-model base is itself based on 'Object' and marked local. Unlike the
			// view models built on it, it is not flagged as a return-type stub.
			case 27:
            {
                // global::DraviNia.ViewModels.ObservableObject
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_27_ObservableObject);
xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// AvatarView is a UserControl entry with an activator and six member names, running
			// from DisplayName through FallbackBrush.
			case 28:
            {
                // global::DraviNia.Controls.AvatarView
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_28_AvatarView);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_28_AvatarView);
                xamlTypeInfo.AddMemberName("DisplayName");
                xamlTypeInfo.AddMemberName("Initials");
                xamlTypeInfo.AddMemberName("ColorKey");
                xamlTypeInfo.AddMemberName("ProfilePicture");
                xamlTypeInfo.AddMemberName("DisplayInitial");
                xamlTypeInfo.AddMemberName("FallbackBrush");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 29:
            {
                // Case 29 wraps its table entries as a plain system type with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 30:
            {
                // global::System.Int32
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// AddFriendDialog is a UserControl entry with a ViewModel member but no activator. The
			// other dialog entries follow the same pattern: BlackList, CreateGroup, DeleteAccount,
			// DetailMessageSearch, ForgetPassword, ForwardMessage, FriendDetail, FriendRequests,
			// GlobalSearch, GroupAvatar, GroupDetail, GroupManageMembers, InviteGroupMembers,
			// QrCode, Register and RemoveGroupMembers. ChangePasswordDialog in case 38 is the
			// exception.
			case 31:
            {
                // global::DraviNia.Controls.AddFriendDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_31_AddFriendDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// AddFriendViewModel follows the view-model pattern: based on ObservableObject by
			// name, with a static initializer, the stub flag and the local flag.
			case 32:
            {
                // global::DraviNia.ViewModels.AddFriendViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_32_AddFriendViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// SearchBoxControl has an activator and four member names. These pair its text with a
			// clear command and the HasText state.
			case 33:
            {
                // global::DraviNia.Controls.SearchBoxControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_33_SearchBoxControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_33_SearchBoxControl);
                xamlTypeInfo.AddMemberName("PlaceholderText");
                xamlTypeInfo.AddMemberName("Text");
                xamlTypeInfo.AddMemberName("ClearCommand");
                xamlTypeInfo.AddMemberName("HasText");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// BlackListUserRowControl lists Friend and UnblockCommand. The next case builds
			// BlockedFriendListItem as an ObservableObject-based stub entry.
			case 34:
            {
                // global::DraviNia.Controls.BlackListUserRowControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_34_BlackListUserRowControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_34_BlackListUserRowControl);
                xamlTypeInfo.AddMemberName("Friend");
                xamlTypeInfo.AddMemberName("UnblockCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// BlockedFriendListItem is based on ObservableObject like the view models and carries
			// the same stub and local flags, although its name reads as a list item.
			case 35:
            {
                // DraviNia.ViewModels.BlockedFriendListItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_35_BlockedFriendListItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// BlackListDialog has a ViewModel member and no activator, like the other dialogs. Its
			// view model is built in the next case.
			case 36:
            {
                // global::DraviNia.Controls.BlackListDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_36_BlackListDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 37:
            {
                // global::DraviNia.ViewModels.BlackListViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_37_BlackListViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChangePasswordDialog is the one dialog entry in this switch that gets an activator.
			// Its StatusSeverity member also appears on the DeleteAccount, ForgetPassword and
			// Register dialog entries, none of which has an activator.
			case 38:
            {
                // global::DraviNia.Controls.ChangePasswordDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_38_ChangePasswordDialog);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_38_ChangePasswordDialog);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.AddMemberName("StatusSeverity");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChangePasswordViewModel gets the same stub and local flags as the other view models,
			// with no activator.
			case 39:
            {
                // global::DraviNia.ViewModels.ChangePasswordViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_39_ChangePasswordViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChatListHeaderControl lists eight members. Four are command names and the rest are
			// the view model, the search kind and two text values.
			case 40:
            {
                // global::DraviNia.Controls.ChatListHeaderControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_40_ChatListHeaderControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_40_ChatListHeaderControl);
                xamlTypeInfo.AddMemberName("ClearSearchCommand");
                xamlTypeInfo.AddMemberName("CreateGroupCommand");
                xamlTypeInfo.AddMemberName("AddFriendCommand");
                xamlTypeInfo.AddMemberName("MyQrCodeCommand");
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.AddMemberName("SearchKind");
                xamlTypeInfo.AddMemberName("PlaceholderText");
                xamlTypeInfo.AddMemberName("SearchText");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// AsyncRelayCommand is based on 'Object', not on ObservableObject. It is marked local
			// and flagged as a stub with no activator, so command-typed members can refer to it
			// without this metadata creating it.
			case 41:
            {
                // global::DraviNia.ViewModels.AsyncRelayCommand
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_41_AsyncRelayCommand);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ShellViewModel follows the usual view-model shape. It is also listed as a member on
			// the MainWindow entry in case 159.
			case 42:
            {
                // global::DraviNia.ViewModels.ShellViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_42_ShellViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChatBackgroundSurface has an activator and three members that describe a pattern
			// preset, its scale and its strength.
			case 43:
            {
                // DraviNia.Controls.ChatBackgroundSurface
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_43_ChatBackgroundSurface);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_43_ChatBackgroundSurface);
                xamlTypeInfo.AddMemberName("PatternScale");
                xamlTypeInfo.AddMemberName("PatternStrength");
                xamlTypeInfo.AddMemberName("PresetId");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// MediaPreviewOverlayControl lists exactly one member name, VideoControlWidth, even
			// though it has an activator like the larger controls.
			case 44:
            {
                // DraviNia.Controls.MediaPreviewOverlayControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_44_MediaPreviewOverlayControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_44_MediaPreviewOverlayControl);
                xamlTypeInfo.AddMemberName("VideoControlWidth");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// MessageSelectionBarControl pairs a Summary value with three command members: cancel,
			// delete and forward.
			case 45:
            {
                // global::DraviNia.Controls.MessageSelectionBarControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_45_MessageSelectionBarControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_45_MessageSelectionBarControl);
                xamlTypeInfo.AddMemberName("Summary");
                xamlTypeInfo.AddMemberName("CancelCommand");
                xamlTypeInfo.AddMemberName("DeleteCommand");
                xamlTypeInfo.AddMemberName("ForwardCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ReplyPreviewControl lists Text and CancelCommand. Both names recur on other entries,
			// and each list is built on its own.
			case 46:
            {
                // global::DraviNia.Controls.ReplyPreviewControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_46_ReplyPreviewControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_46_ReplyPreviewControl);
                xamlTypeInfo.AddMemberName("Text");
                xamlTypeInfo.AddMemberName("CancelCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// MentionSuggestionPanelControl lists Items, SelectedItem and MentionCommand. The
			// IEnumerable`1 and GroupMemberItem entries built next are interface and model stubs
			// without activators.
			case 47:
            {
                // global::DraviNia.Controls.MentionSuggestionPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_47_MentionSuggestionPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_47_MentionSuggestionPanelControl);
                xamlTypeInfo.AddMemberName("Items");
                xamlTypeInfo.AddMemberName("SelectedItem");
                xamlTypeInfo.AddMemberName("MentionCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// The IEnumerable`1 entry is labelled with the open generic name. It has a null base,
			// gets a static initializer and is flagged as a stub. Unlike the IList`1 entries in
			// cases 96 and 181, it gets no CollectionAdd.
			case 48:
            {
                // global::System.Collections.Generic.IEnumerable`1
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_48_IEnumerable);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// GroupMemberItem is based on 'Object', not ObservableObject, and is marked both local
			// and stub with no activator.
			case 49:
            {
                // global::DraviNia.Models.GroupMemberItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_49_GroupMemberItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// StickerPanelControl lists seven members. Packs and Items correspond to the
			// collection entries built in cases 51 to 57.
			case 50:
            {
                // global::DraviNia.Controls.StickerPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_50_StickerPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_50_StickerPanelControl);
                xamlTypeInfo.AddMemberName("Items");
                xamlTypeInfo.AddMemberName("StickerCommand");
                xamlTypeInfo.AddMemberName("Packs");
                xamlTypeInfo.AddMemberName("SelectedStickers");
                xamlTypeInfo.AddMemberName("InitialPackId");
                xamlTypeInfo.AddMemberName("ShowPackTabs");
                xamlTypeInfo.AddMemberName("PackTabsVisibility");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// The collection entries come in pairs. An ObservableCollection`1 entry names the
			// matching Collection`1 as its base using the full generic text, and the next case
			// builds that Collection`1 entry. The observable entry gets CollectionAdd and the stub
			// flag but no activator; the Collection`1 entry gets an activator and CollectionAdd
			// but no stub flag. The same pattern repeats in cases 55/56, 61/62 and 65/66.
			case 51:
            {
                // global::System.Collections.ObjectModel.ObservableCollection`1<DraviNia.Controls.StickerPackGroup>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<DraviNia.Controls.StickerPackGroup>"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_51_ObservableCollection);
                // VectorAdd_51_ObservableCollection is this entry's own add callback. The
                // Collection`1 entry in case 52 gets its own VectorAdd_52_Collection rather than
                // sharing this one, so each entry's add behaviour is wired on its own.
                xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_51_ObservableCollection);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// The Collection`1<StickerPackGroup> entry is based on 'Object' and is the only member
			// of its pair that can be activated here.
			case 52:
            {
                // global::System.Collections.ObjectModel.Collection`1<DraviNia.Controls.StickerPackGroup>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_52_Collection);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_52_Collection);
xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_52_Collection);
xamlType = xamlTypeInfo;
            }
            break;
			// StickerPackGroup lists six members, including tab brushes. It has neither an
			// activator nor the stub flag, the same combination as EmojiGroup in case 63 and as
			// the dialog entries.
			case 53:
            {
                // global::DraviNia.Controls.StickerPackGroup
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_53_StickerPackGroup);
                xamlTypeInfo.AddMemberName("Id");
                xamlTypeInfo.AddMemberName("Name");
                xamlTypeInfo.AddMemberName("Items");
                xamlTypeInfo.AddMemberName("IsSelected");
                xamlTypeInfo.AddMemberName("TabBackground");
                xamlTypeInfo.AddMemberName("TabForeground");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// The IReadOnlyList`1 label appears on cases 54, 64 and 77. Apart from their numbered
			// static initializers the three cases are identical, so which element type each stands
			// for is decided by the table entries at those positions.
			case 54:
            {
                // global::System.Collections.Generic.IReadOnlyList`1
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_54_IReadOnlyList);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ObservableCollection<StickerItem> names
			// 'System.Collections.ObjectModel.Collection`1<DraviNia.Models.StickerItem>' as its
			// base. The generic argument is written with its namespace, as in the StickerPackGroup
			// pair.
			case 55:
            {
                // global::System.Collections.ObjectModel.ObservableCollection`1<DraviNia.Models.StickerItem>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<DraviNia.Models.StickerItem>"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_55_ObservableCollection);
                xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_55_ObservableCollection);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// The Collection`1<StickerItem> half of the pair gets an activator and its own
			// VectorAdd_56_Collection.
			case 56:
            {
                // global::System.Collections.ObjectModel.Collection`1<DraviNia.Models.StickerItem>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_56_Collection);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_56_Collection);
xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_56_Collection);
xamlType = xamlTypeInfo;
            }
            break;
			// StickerItem lists eleven members, from PackId to Label. Unlike StickerPackGroup and
			// EmojiGroup, this model entry gets an activator.
			case 57:
            {
                // global::DraviNia.Models.StickerItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_57_StickerItem);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_57_StickerItem);
                xamlTypeInfo.AddMemberName("PackId");
                xamlTypeInfo.AddMemberName("PackName");
                xamlTypeInfo.AddMemberName("StickerId");
                xamlTypeInfo.AddMemberName("Url");
                xamlTypeInfo.AddMemberName("Cover");
                xamlTypeInfo.AddMemberName("Width");
                xamlTypeInfo.AddMemberName("Height");
                xamlTypeInfo.AddMemberName("Format");
                xamlTypeInfo.AddMemberName("Animated");
                xamlTypeInfo.AddMemberName("PreviewUrl");
                xamlTypeInfo.AddMemberName("Label");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 58:
            {
                // Case 58 wraps its table entries with nothing added; its type is known only from
                // the tables.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// The Win2D CanvasVirtualControl is wrapped as a plain system type, the same treatment
			// given to WinUI and System types that need no delegates.
			case 59:
            {
                // global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasVirtualControl
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// EmojiPanelControl lists four members. Groups and Items correspond to the EmojiGroup
			// collection pair in cases 61 and 62 and the model entry in case 63.
			case 60:
            {
                // global::DraviNia.Controls.EmojiPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_60_EmojiPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_60_EmojiPanelControl);
                xamlTypeInfo.AddMemberName("Items");
                xamlTypeInfo.AddMemberName("EmojiCommand");
                xamlTypeInfo.AddMemberName("Groups");
                xamlTypeInfo.AddMemberName("SelectedItems");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ObservableCollection<EmojiGroup> follows the pair pattern. Its base string names the
			// Controls namespace for EmojiGroup, matching where case 63 places the type.
			case 61:
            {
                // global::System.Collections.ObjectModel.ObservableCollection`1<DraviNia.Controls.EmojiGroup>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<DraviNia.Controls.EmojiGroup>"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_61_ObservableCollection);
                xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_61_ObservableCollection);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// The Collection`1<EmojiGroup> entry gets the activator and its own collection add
			// callback for this pair.
			case 62:
            {
                // global::System.Collections.ObjectModel.Collection`1<DraviNia.Controls.EmojiGroup>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_62_Collection);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_62_Collection);
xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_62_Collection);
xamlType = xamlTypeInfo;
            }
            break;
			// EmojiGroup lists Background and Foreground, where StickerPackGroup uses
			// TabBackground and TabForeground. Like StickerPackGroup, it has no activator and no
			// stub flag.
			case 63:
            {
                // global::DraviNia.Controls.EmojiGroup
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_63_EmojiGroup);
                xamlTypeInfo.AddMemberName("Name");
                xamlTypeInfo.AddMemberName("Items");
                xamlTypeInfo.AddMemberName("IsSelected");
                xamlTypeInfo.AddMemberName("Background");
                xamlTypeInfo.AddMemberName("Foreground");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// This second IReadOnlyList`1 entry differs from case 54 only in its
			// StaticInitializer_64 delegate.
			case 64:
            {
                // global::System.Collections.Generic.IReadOnlyList`1
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_64_IReadOnlyList);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ObservableCollection<System.String> asks for its base as
			// 'System.Collections.ObjectModel.Collection`1<String>', with an unqualified 'String'
			// argument. The sticker and emoji pairs write their arguments with full namespaces, so
			// each base string has to be matched in its own form.
			case 65:
            {
                // global::System.Collections.ObjectModel.ObservableCollection`1<System.String>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<String>"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_65_ObservableCollection);
                xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_65_ObservableCollection);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// The Collection`1<System.String> entry completes the string pair with an activator
			// and VectorAdd_66_Collection.
			case 66:
            {
                // global::System.Collections.ObjectModel.Collection`1<System.String>
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_66_Collection);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_66_Collection);
xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_66_Collection);
xamlType = xamlTypeInfo;
            }
            break;
			// ItemsRepeater is based on 'Microsoft.UI.Xaml.FrameworkElement', not Control. It has
			// an activator and a content property.
			case 67:
            {
                // global::Microsoft.UI.Xaml.Controls.ItemsRepeater
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_67_ItemsRepeater);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_67_ItemsRepeater);
// The qualified content property points at ItemTemplate, which is the first of the member names
// added after it.
xamlTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                xamlTypeInfo.AddMemberName("ItemTemplate");
                xamlTypeInfo.AddMemberName("ItemsSource");
                xamlTypeInfo.AddMemberName("Layout");
                xamlTypeInfo.AddMemberName("Background");
                xamlTypeInfo.AddMemberName("HorizontalCacheLength");
                xamlTypeInfo.AddMemberName("ItemTransitionProvider");
                // The ItemsSourceView member's type is built in case 71 as an Object-based stub
                // with no activator.
                xamlTypeInfo.AddMemberName("ItemsSourceView");
                xamlTypeInfo.AddMemberName("VerticalCacheLength");
                xamlType = xamlTypeInfo;
            }
            break;
			case 68:
            {
                // Case 68 wraps its table entries with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// Layout is based on DependencyObject and gets no activator. Its single member's enum
			// is built in case 74 with three name-value pairs.
			case 69:
            {
                // global::Microsoft.UI.Xaml.Controls.Layout
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_69_Layout);
xamlTypeInfo.AddMemberName("IndexBasedLayoutOrientation");
                xamlType = xamlTypeInfo;
            }
            break;
			// ItemCollectionTransitionProvider is an Object-based stub with no activator; it is
			// referenced as the type of an ItemsRepeater member.
			case 70:
            {
                // global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_70_ItemCollectionTransitionProvider);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ItemsSourceView follows the same Object-based stub shape as the transition provider
			// above.
			case 71:
            {
                // global::Microsoft.UI.Xaml.Controls.ItemsSourceView
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_71_ItemsSourceView);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChatMessageLayout is the app's own layout. Its base chain resolves by name to
			// VirtualizingLayout (case 73), then Layout (case 69), then DependencyObject. It is
			// local, has an activator and lists no members.
			case 72:
            {
                // global::DraviNia.Controls.ChatMessageLayout
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_72_ChatMessageLayout);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_72_ChatMessageLayout);
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// VirtualizingLayout gets an activator and no members, even though it is a framework
			// type. Both ChatMessageLayout and StackLayout name it as their base.
			case 73:
            {
                // global::Microsoft.UI.Xaml.Controls.VirtualizingLayout
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_73_VirtualizingLayout);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_73_VirtualizingLayout);
                xamlType = xamlTypeInfo;
            }
            break;
			// IndexBasedLayoutOrientation pairs three names with their values; 'None',
			// 'TopToBottom' and 'LeftToRight' are each spelled exactly as the enum members.
			case 74:
            {
                // global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_74_IndexBasedLayoutOrientation);
xamlTypeInfo.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                xamlTypeInfo.AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                xamlTypeInfo.AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                xamlType = xamlTypeInfo;
            }
            break;
			// MessageBubbleControl is the largest entry here, with ninety-six member names, an
			// activator and the local flag.
			case 75:
            {
                // global::DraviNia.Controls.MessageBubbleControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_75_MessageBubbleControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_75_MessageBubbleControl);
                // The list mixes the bound Message and command members with many presentation
                // values such as visibilities, brushes, widths and texts. Each name is plain text,
                // so the compiler does not check it against the control's properties; a rename on
                // the control leaves the old string here unchanged.
                xamlTypeInfo.AddMemberName("Message");
                xamlTypeInfo.AddMemberName("BubblePaletteId");
                xamlTypeInfo.AddMemberName("IsGuestConversation");
                xamlTypeInfo.AddMemberName("IsGroupConversation");
                xamlTypeInfo.AddMemberName("MentionMembers");
                xamlTypeInfo.AddMemberName("CopyMessageCommand");
                xamlTypeInfo.AddMemberName("CopyImageCommand");
                xamlTypeInfo.AddMemberName("CopyAttachmentCommand");
                xamlTypeInfo.AddMemberName("OpenAttachmentCommand");
                xamlTypeInfo.AddMemberName("SaveAttachmentCommand");
                xamlTypeInfo.AddMemberName("RedownloadAttachmentCommand");
                xamlTypeInfo.AddMemberName("ShowAttachmentInFolderCommand");
                xamlTypeInfo.AddMemberName("RetryCommand");
                xamlTypeInfo.AddMemberName("DeleteMessageCommand");
                xamlTypeInfo.AddMemberName("EnterMessageSelectionCommand");
                xamlTypeInfo.AddMemberName("ToggleMessageSelectionCommand");
                xamlTypeInfo.AddMemberName("IsSelectionMode");
                xamlTypeInfo.AddMemberName("RecallMessageCommand");
                xamlTypeInfo.AddMemberName("ReplyMessageCommand");
                xamlTypeInfo.AddMemberName("StartAudioCallCommand");
                xamlTypeInfo.AddMemberName("StartVideoCallCommand");
                xamlTypeInfo.AddMemberName("ForwardMessageCommand");
                xamlTypeInfo.AddMemberName("IsAttachmentSendFailed");
                xamlTypeInfo.AddMemberName("IsAttachmentSending");
                xamlTypeInfo.AddMemberName("AttachmentFailureForeground");
                xamlTypeInfo.AddMemberName("AttachmentOutlineBrush");
                xamlTypeInfo.AddMemberName("AttachmentActionForeground");
                xamlTypeInfo.AddMemberName("AttachmentActionGlyph");
                xamlTypeInfo.AddMemberName("AttachmentActionToolTip");
                xamlTypeInfo.AddMemberName("VoiceActionGlyph");
                xamlTypeInfo.AddMemberName("VoiceStateVisibility");
                xamlTypeInfo.AddMemberName("VoiceWaveVisibility");
                xamlTypeInfo.AddMemberName("VoiceStateText");
                xamlTypeInfo.AddMemberName("VoiceActionToolTip");
                xamlTypeInfo.AddMemberName("IsSystemMessage");
                xamlTypeInfo.AddMemberName("SystemMessageVisibility");
                xamlTypeInfo.AddMemberName("NormalMessageVisibility");
                xamlTypeInfo.AddMemberName("SenderNameText");
                xamlTypeInfo.AddMemberName("SenderNameVisibility");
                xamlTypeInfo.AddMemberName("InlineTextVisibility");
                xamlTypeInfo.AddMemberName("CallBubbleVisibility");
                xamlTypeInfo.AddMemberName("CallBubbleActionTip");
                xamlTypeInfo.AddMemberName("BubbleAlignment");
                xamlTypeInfo.AddMemberName("SelectionColumnWidth");
                xamlTypeInfo.AddMemberName("BubbleBackground");
                xamlTypeInfo.AddMemberName("VoiceBubbleBackground");
                xamlTypeInfo.AddMemberName("CallBubbleBackground");
                xamlTypeInfo.AddMemberName("CallBubbleWidth");
                xamlTypeInfo.AddMemberName("BubbleBorderBrush");
                xamlTypeInfo.AddMemberName("BubbleBorderThickness");
                xamlTypeInfo.AddMemberName("BubbleCornerRadius");
                xamlTypeInfo.AddMemberName("BubblePadding");
                xamlTypeInfo.AddMemberName("AvailableBubbleWidth");
                xamlTypeInfo.AddMemberName("BubbleMaxWidth");
                xamlTypeInfo.AddMemberName("BubbleRowMaxWidth");
                xamlTypeInfo.AddMemberName("BubbleOuterMargin");
                xamlTypeInfo.AddMemberName("TextMaxWidth");
                xamlTypeInfo.AddMemberName("ReplyMaxWidth");
                xamlTypeInfo.AddMemberName("ReplyQuoteBackground");
                xamlTypeInfo.AddMemberName("ReplyQuoteAccentBrush");
                xamlTypeInfo.AddMemberName("MediaMaxWidth");
                xamlTypeInfo.AddMemberName("IsLongTextMessage");
                xamlTypeInfo.AddMemberName("MessageTextMaxLines");
                xamlTypeInfo.AddMemberName("LongTextToggleVisibility");
                xamlTypeInfo.AddMemberName("LongTextToggleText");
                xamlTypeInfo.AddMemberName("ImageMaxHeight");
                xamlTypeInfo.AddMemberName("ImagePreviewWidth");
                xamlTypeInfo.AddMemberName("ImagePreviewHeight");
                xamlTypeInfo.AddMemberName("ImagePreviewToolTip");
                xamlTypeInfo.AddMemberName("ImageUploadFailureVisibility");
                xamlTypeInfo.AddMemberName("AttachmentFailureNoticeVisibility");
                xamlTypeInfo.AddMemberName("VideoHeight");
                xamlTypeInfo.AddMemberName("VoiceBubbleWidth");
                xamlTypeInfo.AddMemberName("FileBubbleWidth");
                xamlTypeInfo.AddMemberName("FileDetailText");
                xamlTypeInfo.AddMemberName("FileActionForeground");
                xamlTypeInfo.AddMemberName("FileDetailForeground");
                xamlTypeInfo.AddMemberName("FileCardBackground");
                xamlTypeInfo.AddMemberName("FileIconBackground");
                // The attachment download names here (IsAttachmentDownloading through
                // AttachmentProgressVisibility) form one contiguous run, separate from the earlier
                // IsAttachmentSending and IsAttachmentSendFailed names.
                xamlTypeInfo.AddMemberName("IsAttachmentDownloading");
                xamlTypeInfo.AddMemberName("AttachmentDownloadProgress");
                xamlTypeInfo.AddMemberName("AttachmentDownloadLabel");
                xamlTypeInfo.AddMemberName("AttachmentDownloadText");
                xamlTypeInfo.AddMemberName("AttachmentStateText");
                xamlTypeInfo.AddMemberName("AttachmentStateForeground");
                xamlTypeInfo.AddMemberName("AttachmentProgressValue");
                xamlTypeInfo.AddMemberName("AttachmentProgressText");
                xamlTypeInfo.AddMemberName("AttachmentProgressVisibility");
                xamlTypeInfo.AddMemberName("IncomingVisibility");
                xamlTypeInfo.AddMemberName("IncomingGuestAvatarVisibility");
                xamlTypeInfo.AddMemberName("MineStatusVisibility");
                xamlTypeInfo.AddMemberName("InlineMetaVisibility");
                xamlTypeInfo.AddMemberName("MineVisibility");
                xamlTypeInfo.AddMemberName("BurnChipVisibility");
                xamlTypeInfo.AddMemberName("MineBurnChipVisibility");
                xamlTypeInfo.AddMemberName("IncomingBurnChipVisibility");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChatMessage is an Object-based model entry, marked local and stub with no activator.
			// It is the type of the bubble control's Message member.
			case 76:
            {
                // global::DraviNia.Models.ChatMessage
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_76_ChatMessage);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 77:
            {
                // global::System.Collections.Generic.IReadOnlyList`1
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                // The third IReadOnlyList`1 entry, like cases 54 and 64, differs only in its
                // numbered static initializer.
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_77_IReadOnlyList);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			case 78:
            {
                // Case 78 wraps its table entries with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// GridLength, Thickness and CornerRadius (cases 79 to 81) are based on
			// 'System.ValueType' and flagged as stubs with no activator, so they describe member
			// types without this metadata constructing them.
			case 79:
            {
                // global::Microsoft.UI.Xaml.GridLength
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_79_GridLength);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			case 80:
            {
                // global::Microsoft.UI.Xaml.Thickness
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                // Thickness uses the same value-type stub shape as GridLength above.
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_80_Thickness);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			case 81:
            {
                // global::Microsoft.UI.Xaml.CornerRadius
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                // CornerRadius is the third value-type stub in this run, identical in shape to the
                // two before it.
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_81_CornerRadius);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ChatPanelControl lists fourteen members. Most are command names, together with a
			// palette id, search-panel state, scroll padding and the ViewModel.
			case 82:
            {
                // global::DraviNia.Controls.ChatPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_82_ChatPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_82_ChatPanelControl);
                xamlTypeInfo.AddMemberName("ChatBubblePaletteId");
                xamlTypeInfo.AddMemberName("FriendDetailCommand");
                xamlTypeInfo.AddMemberName("GroupDetailCommand");
                xamlTypeInfo.AddMemberName("ConversationDetailCommand");
                xamlTypeInfo.AddMemberName("ForwardMessageCommand");
                xamlTypeInfo.AddMemberName("ForwardSelectedMessagesCommand");
                xamlTypeInfo.AddMemberName("ConfirmDeleteSelectedMessagesCommand");
                xamlTypeInfo.AddMemberName("ClearMessagesCommand");
                xamlTypeInfo.AddMemberName("CloseConversationCommand");
                xamlTypeInfo.AddMemberName("ConfirmPasteImageCommand");
                xamlTypeInfo.AddMemberName("IsMessageSearchPanelOpen");
                xamlTypeInfo.AddMemberName("MessageSearchCounterText");
                xamlTypeInfo.AddMemberName("MessageScrollPadding");
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// InfoBadge is based on Control and has an activator. Its TemplateSettings type is
			// built in the next case with the usual stub shape.
			case 83:
            {
                // global::Microsoft.UI.Xaml.Controls.InfoBadge
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_83_InfoBadge);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_83_InfoBadge);
                xamlTypeInfo.AddMemberName("Value");
                xamlTypeInfo.AddMemberName("IconSource");
                xamlTypeInfo.AddMemberName("TemplateSettings");
                xamlType = xamlTypeInfo;
            }
            break;
			case 84:
            {
                // global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_84_InfoBadgeTemplateSettings);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// ContactListPanelControl is a UserControl entry with an activator and only a
			// ViewModel member.
			case 85:
            {
                // global::DraviNia.Controls.ContactListPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_85_ContactListPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_85_ContactListPanelControl);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ConversationListItemControl lists one member, Conversation. Its type is built in
			// case 87 as an Object-based stub.
			case 86:
            {
                // global::DraviNia.Controls.ConversationListItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_86_ConversationListItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_86_ConversationListItemControl);
                xamlTypeInfo.AddMemberName("Conversation");
                xamlTypeInfo.SetIsLocalType();
                // ConversationItem is local and flagged as a stub, with no activator.
                xamlType = xamlTypeInfo;
            }
            break;
			case 87:
            {
                // global::DraviNia.Models.ConversationItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_87_ConversationItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ConversationListControl lists twelve members: eleven command names followed by
			// ViewModel.
			case 88:
            {
                // global::DraviNia.Controls.ConversationListControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_88_ConversationListControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_88_ConversationListControl);
                xamlTypeInfo.AddMemberName("AddFriendCommand");
                xamlTypeInfo.AddMemberName("FriendRequestsCommand");
                xamlTypeInfo.AddMemberName("BlackListCommand");
                xamlTypeInfo.AddMemberName("CreateGroupCommand");
                xamlTypeInfo.AddMemberName("GlobalSearchCommand");
                xamlTypeInfo.AddMemberName("ConfirmDeleteConversationCommand");
                xamlTypeInfo.AddMemberName("ToggleContextPinCommand");
                xamlTypeInfo.AddMemberName("ToggleContextMuteCommand");
                xamlTypeInfo.AddMemberName("ClearContextUnreadCommand");
                xamlTypeInfo.AddMemberName("ConfirmDeleteContextConversationCommand");
                xamlTypeInfo.AddMemberName("OpenContextConversationWindowCommand");
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// StackLayout names VirtualizingLayout as its base, like ChatMessageLayout, and adds
			// Spacing and Orientation.
			case 89:
            {
                // global::Microsoft.UI.Xaml.Controls.StackLayout
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_89_StackLayout);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_89_StackLayout);
                xamlTypeInfo.AddMemberName("Spacing");
                xamlTypeInfo.AddMemberName("Orientation");
                xamlType = xamlTypeInfo;
            }
            break;
			// The Orientation enum is wrapped as a plain system type with no AddEnumValue calls,
			// unlike the other enums in this switch, which are XamlUserType entries based on
			// System.Enum with their values listed.
			case 90:
            {
                // global::Microsoft.UI.Xaml.Controls.Orientation
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// CreateGroupDialog follows the dialog shape: a ViewModel member, no activator and the
			// local flag.
			case 91:
            {
                // global::DraviNia.Controls.CreateGroupDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_91_CreateGroupDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 92:
            {
                // global::DraviNia.ViewModels.CreateGroupViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_92_CreateGroupViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// DeleteAccountDialog adds StatusSeverity next to ViewModel, like the ChangePassword,
			// ForgetPassword and Register dialogs.
			case 93:
            {
                // global::DraviNia.Controls.DeleteAccountDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_93_DeleteAccountDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.AddMemberName("StatusSeverity");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 94:
            {
                // global::DraviNia.ViewModels.DeleteAccountViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_94_DeleteAccountViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// TabView is based on Control, and its content property is TabItems. It lists nineteen
			// member names, one of them TabWidthMode, whose enum is built in case 97.
			case 95:
            {
                // global::Microsoft.UI.Xaml.Controls.TabView
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_95_TabView);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_95_TabView);
// The content property text ends in 'TabItems', which is also the first member name added below.
xamlTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                xamlTypeInfo.AddMemberName("TabItems");
                xamlTypeInfo.AddMemberName("CanDragTabs");
                xamlTypeInfo.AddMemberName("CanReorderTabs");
                xamlTypeInfo.AddMemberName("IsAddTabButtonVisible");
                xamlTypeInfo.AddMemberName("TabWidthMode");
                xamlTypeInfo.AddMemberName("AddTabButtonCommand");
                xamlTypeInfo.AddMemberName("AddTabButtonCommandParameter");
                xamlTypeInfo.AddMemberName("AllowDropTabs");
                xamlTypeInfo.AddMemberName("CanTearOutTabs");
                xamlTypeInfo.AddMemberName("CloseButtonOverlayMode");
                xamlTypeInfo.AddMemberName("SelectedIndex");
                xamlTypeInfo.AddMemberName("SelectedItem");
                xamlTypeInfo.AddMemberName("TabItemTemplate");
                xamlTypeInfo.AddMemberName("TabItemTemplateSelector");
                xamlTypeInfo.AddMemberName("TabItemsSource");
                xamlTypeInfo.AddMemberName("TabStripFooter");
                xamlTypeInfo.AddMemberName("TabStripFooterTemplate");
                xamlTypeInfo.AddMemberName("TabStripHeader");
                xamlTypeInfo.AddMemberName("TabStripHeaderTemplate");
                xamlType = xamlTypeInfo;
            }
            break;
			// This IList`1 entry has a null base like the other interfaces, but unlike the
			// IEnumerable`1 and IReadOnlyList`1 entries it gets a CollectionAdd callback,
			// VectorAdd_96_IList.
			case 96:
            {
                // global::System.Collections.Generic.IList`1
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_96_IList);
                xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_96_IList);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// TabViewWidthMode pairs three names with their values. Its base is requested as
			// 'System.Enum', which links it into the chain built in cases 14 and 15.
			case 97:
            {
                // global::Microsoft.UI.Xaml.Controls.TabViewWidthMode
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_97_TabViewWidthMode);
xamlTypeInfo.AddEnumValue("Equal", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                xamlTypeInfo.AddEnumValue("SizeToContent", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                xamlTypeInfo.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);
                xamlType = xamlTypeInfo;
            }
            break;
			// TabViewCloseButtonOverlayMode lists Auto, OnPointerOver and Always. Each pair is an
			// explicit call, so the accepted names are exactly the three written here.
			case 98:
            {
                // global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_98_TabViewCloseButtonOverlayMode);
xamlTypeInfo.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                xamlTypeInfo.AddEnumValue("OnPointerOver", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                xamlTypeInfo.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);
                xamlType = xamlTypeInfo;
            }
            break;
			case 99:
            {
                // Case 99 wraps its table entries with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// TabViewItem names 'Microsoft.UI.Xaml.Controls.ListViewItem' as its base and has an
			// activator. Its TabViewTemplateSettings member's type is built in case 103.
			case 100:
            {
                // global::Microsoft.UI.Xaml.Controls.TabViewItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_100_TabViewItem);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_100_TabViewItem);
                xamlTypeInfo.AddMemberName("Header");
                xamlTypeInfo.AddMemberName("IsClosable");
                xamlTypeInfo.AddMemberName("HeaderTemplate");
                xamlTypeInfo.AddMemberName("IconSource");
                xamlTypeInfo.AddMemberName("TabViewTemplateSettings");
                xamlType = xamlTypeInfo;
            }
            break;
			// DataTemplate and Brush in cases 101 and 102 are plain system wrappers, because
			// nothing beyond a name and a Type is attached to them.
			case 101:
            {
                // global::Microsoft.UI.Xaml.DataTemplate
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			case 102:
            {
                // global::Microsoft.UI.Xaml.Media.Brush
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// TabViewItemTemplateSettings follows the template-settings shape: a DependencyObject
			// base, a static initializer and the stub flag.
			case 103:
            {
                // global::Microsoft.UI.Xaml.Controls.TabViewItemTemplateSettings
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_103_TabViewItemTemplateSettings);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// DetailMessageSearchDialog uses the dialog shape. Its view model is the next entry.
			case 104:
            {
                // global::DraviNia.Controls.DetailMessageSearchDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_104_DetailMessageSearchDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 105:
            {
                // global::DraviNia.ViewModels.DetailMessageSearchViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_105_DetailMessageSearchViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// EventLogPanelControl has an activator and a ViewModel member, but no view-model
			// entry is built beside it in this switch.
			case 106:
            {
                // global::DraviNia.Controls.EventLogPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_106_EventLogPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_106_EventLogPanelControl);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ForgetPasswordDialog adds StatusSeverity next to ViewModel and has no activator.
			case 107:
            {
                // global::DraviNia.Controls.ForgetPasswordDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_107_ForgetPasswordDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.AddMemberName("StatusSeverity");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 108:
            {
                // global::DraviNia.ViewModels.ForgetPasswordViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_108_ForgetPasswordViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ForwardTargetListItemControl lists ten members that describe one forward target: its
			// name, initial, avatar, preview, labels and selection state.
			case 109:
            {
                // global::DraviNia.Controls.ForwardTargetListItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_109_ForwardTargetListItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_109_ForwardTargetListItemControl);
                xamlTypeInfo.AddMemberName("Target");
                xamlTypeInfo.AddMemberName("TargetName");
                xamlTypeInfo.AddMemberName("TargetInitial");
                xamlTypeInfo.AddMemberName("TargetAvatarImage");
                xamlTypeInfo.AddMemberName("TargetAvatarColorKey");
                xamlTypeInfo.AddMemberName("TargetPreview");
                xamlTypeInfo.AddMemberName("TargetKindLabel");
                xamlTypeInfo.AddMemberName("TargetIdLabel");
                xamlTypeInfo.AddMemberName("HasTargetIdLabel");
                xamlTypeInfo.AddMemberName("IsTargetSelected");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ForwardTargetItem is ObservableObject-based and flagged as local and stub, like the
			// view models.
			case 110:
            {
                // global::DraviNia.ViewModels.ForwardTargetItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_110_ForwardTargetItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ForwardMessageDialog follows the dialog shape. Its view model is built in case 112.
			case 111:
            {
                // global::DraviNia.Controls.ForwardMessageDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_111_ForwardMessageDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 112:
            {
                // global::DraviNia.ViewModels.ForwardMessageViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_112_ForwardMessageViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// FriendDetailDialog and its view model in case 114 follow the dialog and view-model
			// shapes.
			case 113:
            {
                // global::DraviNia.Controls.FriendDetailDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_113_FriendDetailDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 114:
            {
                // global::DraviNia.ViewModels.FriendDetailViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_114_FriendDetailViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// FriendRequestListItemControl lists Request plus accept and reject commands, and has
			// an activator.
			case 115:
            {
                // global::DraviNia.Controls.FriendRequestListItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_115_FriendRequestListItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_115_FriendRequestListItemControl);
                xamlTypeInfo.AddMemberName("Request");
                xamlTypeInfo.AddMemberName("AcceptCommand");
                xamlTypeInfo.AddMemberName("RejectCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// FriendRequestItem is based on 'Object' rather than ObservableObject, unlike
			// ForwardTargetItem and GlobalSearchResultItem, but it carries the same local and stub
			// flags.
			case 116:
            {
                // DraviNia.ViewModels.FriendRequestItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_116_FriendRequestItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// FriendRequestsDialog follows the dialog shape. Its view model is built in case 118.
			case 117:
            {
                // global::DraviNia.Controls.FriendRequestsDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_117_FriendRequestsDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 118:
            {
                // global::DraviNia.ViewModels.FriendRequestsViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_118_FriendRequestsViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// GlobalSearchResultItemControl lists one member, Result, whose item type is built in
			// case 120.
			case 119:
            {
                // global::DraviNia.Controls.GlobalSearchResultItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_119_GlobalSearchResultItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_119_GlobalSearchResultItemControl);
                xamlTypeInfo.AddMemberName("Result");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 120:
            {
                // global::DraviNia.ViewModels.GlobalSearchResultItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_120_GlobalSearchResultItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// GlobalSearchDialog and its view model in case 122 follow the usual dialog and
			// view-model pair.
			case 121:
            {
                // global::DraviNia.Controls.GlobalSearchDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_121_GlobalSearchDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 122:
            {
                // global::DraviNia.ViewModels.GlobalSearchViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_122_GlobalSearchViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// GroupAvatarDialog follows the dialog shape with a single ViewModel member.
			case 123:
            {
                // global::DraviNia.Controls.GroupAvatarDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_123_GroupAvatarDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 124:
            {
                // global::DraviNia.ViewModels.GroupAvatarViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_124_GroupAvatarViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// GroupMemberListItemControl lists twenty-one members. There are five command names,
			// and the rest are capability and visibility values such as CanManageAdmins and
			// HasAnyActions, plus CurrentUserId, CurrentMemberRole and RoleDisplayText.
			case 125:
            {
                // global::DraviNia.Controls.GroupMemberListItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_125_GroupMemberListItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_125_GroupMemberListItemControl);
                xamlTypeInfo.AddMemberName("Member");
                xamlTypeInfo.AddMemberName("SetAdminCommand");
                xamlTypeInfo.AddMemberName("RemoveAdminCommand");
                xamlTypeInfo.AddMemberName("MuteCommand");
                xamlTypeInfo.AddMemberName("UnmuteCommand");
                xamlTypeInfo.AddMemberName("TransferOwnerCommand");
                xamlTypeInfo.AddMemberName("CanManageAdmins");
                xamlTypeInfo.AddMemberName("CanManageMembers");
                xamlTypeInfo.AddMemberName("CanTransferOwnership");
                xamlTypeInfo.AddMemberName("CurrentUserId");
                xamlTypeInfo.AddMemberName("CurrentMemberRole");
                xamlTypeInfo.AddMemberName("UseInlineManagementActions");
                xamlTypeInfo.AddMemberName("CanShowSetAdmin");
                xamlTypeInfo.AddMemberName("CanShowRemoveAdmin");
                xamlTypeInfo.AddMemberName("CanShowMute");
                xamlTypeInfo.AddMemberName("CanShowUnmute");
                xamlTypeInfo.AddMemberName("CanShowTransferOwner");
                xamlTypeInfo.AddMemberName("HasAnyActions");
                xamlTypeInfo.AddMemberName("CanShowInlineActions");
                xamlTypeInfo.AddMemberName("CanShowOverflowActions");
                xamlTypeInfo.AddMemberName("RoleDisplayText");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 126:
            {
                // Case 126 wraps its table entries with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// GroupDetailDialog lists ViewModel plus five command names and has no activator. It
			// is the dialog entry with the most members.
			case 127:
            {
                // global::DraviNia.Controls.GroupDetailDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_127_GroupDetailDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.AddMemberName("InviteMembersCommand");
                xamlTypeInfo.AddMemberName("RemoveMembersCommand");
                xamlTypeInfo.AddMemberName("ManageMembersCommand");
                xamlTypeInfo.AddMemberName("ShowQrCodeCommand");
                xamlTypeInfo.AddMemberName("ShowGroupAvatarCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 128:
            {
                // global::DraviNia.ViewModels.GroupDetailViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_128_GroupDetailViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// GroupListPanelControl has an activator and only a ViewModel member.
			case 129:
            {
                // global::DraviNia.Controls.GroupListPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_129_GroupListPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_129_GroupListPanelControl);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// GroupManageMembersDialog follows the dialog shape, and no view-model entry is built
			// next to it, unlike most dialogs here.
			case 130:
            {
                // global::DraviNia.Controls.GroupManageMembersDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_130_GroupManageMembersDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// InviteGroupMembersDialog is paired with InviteGroupMembersViewModel in the next
			// case.
			case 131:
            {
                // global::DraviNia.Controls.InviteGroupMembersDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_131_InviteGroupMembersDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 132:
            {
                // global::DraviNia.ViewModels.InviteGroupMembersViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_132_InviteGroupMembersViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// PrivacySettingsControl has an activator and a ViewModel member, whose type is built
			// in case 134.
			case 133:
            {
                // global::DraviNia.Controls.PrivacySettingsControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_133_PrivacySettingsControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_133_PrivacySettingsControl);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 134:
            {
                // global::DraviNia.ViewModels.PrivacySettingsViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_134_PrivacySettingsViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// PrivateChatDetailControl is a UserControl entry without an activator. It is one of
			// the few non-dialog controls in that position.
			case 135:
            {
                // global::DraviNia.Controls.PrivateChatDetailControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_135_PrivateChatDetailControl);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ProfileSettingsControl lists ShowMyQrCodeCommand and ViewModel, with
			// ProfileSettingsViewModel built in case 137.
			case 136:
            {
                // global::DraviNia.Controls.ProfileSettingsControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_136_ProfileSettingsControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_136_ProfileSettingsControl);
                xamlTypeInfo.AddMemberName("ShowMyQrCodeCommand");
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 137:
            {
                // global::DraviNia.ViewModels.ProfileSettingsViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_137_ProfileSettingsViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// QrCodeDialog and its view model in case 139 form another dialog and view-model pair.
			case 138:
            {
                // global::DraviNia.Controls.QrCodeDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_138_QrCodeDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 139:
            {
                // global::DraviNia.ViewModels.QrCodeViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_139_QrCodeViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// RegisterDialog adds StatusSeverity next to ViewModel, like the other account
			// dialogs.
			case 140:
            {
                // global::DraviNia.Controls.RegisterDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_140_RegisterDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.AddMemberName("StatusSeverity");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 141:
            {
                // global::DraviNia.ViewModels.RegisterViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_141_RegisterViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// SelectableGroupMemberListItemControl lists one member, Member, whose item type is
			// built in case 143.
			case 142:
            {
                // global::DraviNia.Controls.SelectableGroupMemberListItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_142_SelectableGroupMemberListItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_142_SelectableGroupMemberListItemControl);
                xamlTypeInfo.AddMemberName("Member");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 143:
            {
                // DraviNia.ViewModels.SelectableGroupMemberItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_143_SelectableGroupMemberItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// RemoveGroupMembersDialog follows the dialog shape. Its view model is built in case
			// 145.
			case 144:
            {
                // global::DraviNia.Controls.RemoveGroupMembersDialog
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_144_RemoveGroupMembersDialog);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 145:
            {
                // global::DraviNia.ViewModels.RemoveGroupMembersViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_145_RemoveGroupMembersViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// SelectableFriendListItemControl lists one member, Friend, whose item type is built
			// in case 147.
			case 146:
            {
                // global::DraviNia.Controls.SelectableFriendListItemControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_146_SelectableFriendListItemControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_146_SelectableFriendListItemControl);
                xamlTypeInfo.AddMemberName("Friend");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 147:
            {
                // DraviNia.ViewModels.SelectableFriendItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_147_SelectableFriendItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// SettingsPanelControl lists three commands and four view-model members: Profile,
			// Privacy, About and its own ViewModel. These view models' entries are built in cases
			// 137, 134, 26 and elsewhere.
			case 148:
            {
                // global::DraviNia.Controls.SettingsPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_148_SettingsPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_148_SettingsPanelControl);
                xamlTypeInfo.AddMemberName("ChangePasswordCommand");
                xamlTypeInfo.AddMemberName("ClearLocalChatDataCommand");
                xamlTypeInfo.AddMemberName("DeleteAccountCommand");
                xamlTypeInfo.AddMemberName("ProfileViewModel");
                xamlTypeInfo.AddMemberName("PrivacyViewModel");
                xamlTypeInfo.AddMemberName("AboutViewModel");
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ShellFooterControl lists eight command names followed by ViewModel.
			case 149:
            {
                // global::DraviNia.Controls.ShellFooterControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_149_ShellFooterControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_149_ShellFooterControl);
                xamlTypeInfo.AddMemberName("ConfirmLogoutCommand");
                xamlTypeInfo.AddMemberName("ShowSelfDetailCommand");
                xamlTypeInfo.AddMemberName("ShowChatBackgroundCommand");
                xamlTypeInfo.AddMemberName("ShowAppLockSettingsCommand");
                xamlTypeInfo.AddMemberName("LockApplicationCommand");
                xamlTypeInfo.AddMemberName("CheckVersionCommand");
                xamlTypeInfo.AddMemberName("RestoreChatDataCommand");
                xamlTypeInfo.AddMemberName("ConfirmClearLocalChatDataCommand");
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// StickerTileControl lists Sticker plus two size values, TileSize and ImageSize.
			case 150:
            {
                // global::DraviNia.Controls.StickerTileControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_150_StickerTileControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_150_StickerTileControl);
                xamlTypeInfo.AddMemberName("Sticker");
                xamlTypeInfo.AddMemberName("TileSize");
                xamlTypeInfo.AddMemberName("ImageSize");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// SystemNotificationCardControl lists Notification plus link and clear commands. The
			// notification item entry is built next as an Object-based stub.
			case 151:
            {
                // global::DraviNia.Controls.SystemNotificationCardControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_151_SystemNotificationCardControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_151_SystemNotificationCardControl);
                xamlTypeInfo.AddMemberName("Notification");
                xamlTypeInfo.AddMemberName("OpenLinkCommand");
                xamlTypeInfo.AddMemberName("ClearNotificationCommand");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 152:
            {
                // global::DraviNia.ViewModels.SystemNotificationItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_152_SystemNotificationItem);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// SystemNotificationsPanelControl has an activator and only a ViewModel member.
			case 153:
            {
                // global::DraviNia.Controls.SystemNotificationsPanelControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_153_SystemNotificationsPanelControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_153_SystemNotificationsPanelControl);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// TrayPreviewControl has an activator and a ViewModel member. Its view model is built
			// in case 155.
			case 154:
            {
                // global::DraviNia.Controls.TrayPreviewControl
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_154_TrayPreviewControl);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_154_TrayPreviewControl);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 155:
            {
                // global::DraviNia.ViewModels.TrayPreviewViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_155_TrayPreviewViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// LoginView is a UserControl entry despite its Views namespace. It has an activator
			// and a ViewModel member.
			case 156:
            {
                // global::DraviNia.Views.LoginView
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_156_LoginView);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_156_LoginView);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 157:
            {
                // global::DraviNia.ViewModels.LoginViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_157_LoginViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ShellView has the same shape as LoginView.
			case 158:
            {
                // global::DraviNia.Views.ShellView
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_158_ShellView);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_158_ShellView);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// MainWindow names 'Microsoft.UI.Xaml.Window' as its base, whose own entry in case 160
			// is a plain system wrapper. It has an activator and lists the two view models
			// LoginViewModel and ShellViewModel.
			case 159:
            {
                // global::DraviNia.MainWindow
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_159_MainWindow);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_159_MainWindow);
                xamlTypeInfo.AddMemberName("LoginViewModel");
                xamlTypeInfo.AddMemberName("ShellViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 160:
            {
                // global::Microsoft.UI.Xaml.Window
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// CallWindow is based on Window and has a ViewModel member but no activator, unlike
			// MainWindow and the two tray windows.
			case 161:
            {
                // global::DraviNia.CallWindow
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_161_CallWindow);
xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// ImageEditorWindow is based on Window with no activator and no member names; only the
			// static initializer and the local flag are set.
			case 162:
            {
                // DraviNia.Windows.ImageEditorWindow
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_162_ImageEditorWindow);
xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationView names 'Microsoft.UI.Xaml.Controls.ContentControl' as its base and
			// lists thirty-seven members. Its enum-typed members have their own entries in cases
			// 164 to 172.
			case 163:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationView
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_163_NavigationView);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_163_NavigationView);
                xamlTypeInfo.AddMemberName("PaneDisplayMode");
                xamlTypeInfo.AddMemberName("IsPaneOpen");
                xamlTypeInfo.AddMemberName("IsPaneToggleButtonVisible");
                xamlTypeInfo.AddMemberName("CompactPaneLength");
                xamlTypeInfo.AddMemberName("OpenPaneLength");
                xamlTypeInfo.AddMemberName("IsBackButtonVisible");
                xamlTypeInfo.AddMemberName("IsSettingsVisible");
                xamlTypeInfo.AddMemberName("MenuItems");
                xamlTypeInfo.AddMemberName("PaneFooter");
                xamlTypeInfo.AddMemberName("AlwaysShowHeader");
                xamlTypeInfo.AddMemberName("AutoSuggestBox");
                xamlTypeInfo.AddMemberName("CompactModeThresholdWidth");
                xamlTypeInfo.AddMemberName("ContentOverlay");
                xamlTypeInfo.AddMemberName("DisplayMode");
                xamlTypeInfo.AddMemberName("ExpandedModeThresholdWidth");
                xamlTypeInfo.AddMemberName("FooterMenuItems");
                xamlTypeInfo.AddMemberName("FooterMenuItemsSource");
                xamlTypeInfo.AddMemberName("Header");
                xamlTypeInfo.AddMemberName("HeaderTemplate");
                xamlTypeInfo.AddMemberName("IsBackEnabled");
                xamlTypeInfo.AddMemberName("IsPaneVisible");
                xamlTypeInfo.AddMemberName("IsTitleBarAutoPaddingEnabled");
                xamlTypeInfo.AddMemberName("MenuItemContainerStyle");
                xamlTypeInfo.AddMemberName("MenuItemContainerStyleSelector");
                xamlTypeInfo.AddMemberName("MenuItemTemplate");
                xamlTypeInfo.AddMemberName("MenuItemTemplateSelector");
                xamlTypeInfo.AddMemberName("MenuItemsSource");
                xamlTypeInfo.AddMemberName("OverflowLabelMode");
                xamlTypeInfo.AddMemberName("PaneCustomContent");
                xamlTypeInfo.AddMemberName("PaneHeader");
                xamlTypeInfo.AddMemberName("PaneTitle");
                xamlTypeInfo.AddMemberName("PaneToggleButtonStyle");
                xamlTypeInfo.AddMemberName("SelectedItem");
                xamlTypeInfo.AddMemberName("SelectionFollowsFocus");
                xamlTypeInfo.AddMemberName("SettingsItem");
                xamlTypeInfo.AddMemberName("ShoulderNavigationEnabled");
                xamlTypeInfo.AddMemberName("TemplateSettings");
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewPaneDisplayMode lists five name-value pairs, Auto, Left, Top,
			// LeftCompact and LeftMinimal. Its value list is the longest among the enum entries
			// after InfoBarSeverity's four.
			case 164:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_164_NavigationViewPaneDisplayMode);
xamlTypeInfo.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                xamlTypeInfo.AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                xamlTypeInfo.AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                xamlTypeInfo.AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                xamlTypeInfo.AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewBackButtonVisible lists Collapsed, Visible and Auto, each paired with
			// the enum value of the same spelling.
			case 165:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_165_NavigationViewBackButtonVisible);
xamlTypeInfo.AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                xamlTypeInfo.AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                xamlTypeInfo.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                xamlType = xamlTypeInfo;
            }
            break;
			case 166:
            {
                // Case 166 wraps its table entries with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// NavigationViewItemHeader is a plain system wrapper, unlike NavigationViewItem in
			// case 174, which gets an activator and members.
			case 167:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewItemHeader
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// NavigationViewDisplayMode lists Minimal, Compact and Expanded as its accepted names.
			case 168:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_168_NavigationViewDisplayMode);
xamlTypeInfo.AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                xamlTypeInfo.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                xamlTypeInfo.AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                xamlType = xamlTypeInfo;
            }
            break;
			case 169:
            {
                // Case 169 wraps its table entries with nothing added.
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// NavigationViewOverflowLabelMode lists two pairs, MoreLabel and NoLabel.
			case 170:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_170_NavigationViewOverflowLabelMode);
xamlTypeInfo.AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                xamlTypeInfo.AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewSelectionFollowsFocus lists two pairs, Disabled and Enabled.
			case 171:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_171_NavigationViewSelectionFollowsFocus);
xamlTypeInfo.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                xamlTypeInfo.AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewShoulderNavigationEnabled lists three pairs.
			// 'WhenSelectionFollowsFocus' has to match the enum member's spelling exactly, as
			// every name string here does.
			case 172:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_172_NavigationViewShoulderNavigationEnabled);
xamlTypeInfo.AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                xamlTypeInfo.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                xamlTypeInfo.AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewTemplateSettings completes the template-settings group with the same
			// DependencyObject base, stub flag and no activator.
			case 173:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_173_NavigationViewTemplateSettings);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewItem names NavigationViewItemBase (case 175) as its base and lists
			// nine members. IsSelected is added on the base entry instead.
			case 174:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewItem
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_174_NavigationViewItem);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_174_NavigationViewItem);
                xamlTypeInfo.AddMemberName("Icon");
                xamlTypeInfo.AddMemberName("InfoBadge");
                xamlTypeInfo.AddMemberName("CompactPaneLength");
                xamlTypeInfo.AddMemberName("HasUnrealizedChildren");
                xamlTypeInfo.AddMemberName("IsChildSelected");
                xamlTypeInfo.AddMemberName("IsExpanded");
                xamlTypeInfo.AddMemberName("MenuItems");
                xamlTypeInfo.AddMemberName("MenuItemsSource");
                xamlTypeInfo.AddMemberName("SelectsOnInvoked");
                xamlType = xamlTypeInfo;
            }
            break;
			// NavigationViewItemBase is based on ContentControl, has no activator and lists only
			// IsSelected.
			case 175:
            {
                // global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_175_NavigationViewItemBase);
xamlTypeInfo.AddMemberName("IsSelected");
                xamlType = xamlTypeInfo;
            }
            break;
			// AutomationProperties is a plain system wrapper, with no base, members or delegates
			// attached.
			case 176:
            {
                // global::Microsoft.UI.Xaml.Automation.AutomationProperties
                xamlType = new global::DraviNia.DraviNia_XamlTypeInfo.XamlSystemBaseType(typeName, type);
            }
            break;
			// TrayMessageListWindow is based on Window, has an activator and a ViewModel member
			// whose type is built in case 178.
			case 177:
            {
                // global::DraviNia.TrayMessageListWindow
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_177_TrayMessageListWindow);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_177_TrayMessageListWindow);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			case 178:
            {
                // global::DraviNia.ViewModels.TrayMessageListViewModel
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("DraviNia.ViewModels.ObservableObject"));
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_178_TrayMessageListViewModel);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// TrayPreviewWindow has the same shape as TrayMessageListWindow: a Window base, an
			// activator and a ViewModel member.
			case 179:
            {
                // global::DraviNia.TrayPreviewWindow
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_179_TrayPreviewWindow);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_179_TrayPreviewWindow);
                xamlTypeInfo.AddMemberName("ViewModel");
                xamlTypeInfo.SetIsLocalType();
                xamlType = xamlTypeInfo;
            }
            break;
			// TreeViewNode is based on DependencyObject, has an activator and seven members,
			// including Children and Parent.
			case 180:
            {
                // global::Microsoft.UI.Xaml.Controls.TreeViewNode
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                xamlTypeInfo.Activator = new global::DraviNia.DraviNia_XamlTypeInfo.Activator(Activate_180_TreeViewNode);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_180_TreeViewNode);
                xamlTypeInfo.AddMemberName("Children");
                xamlTypeInfo.AddMemberName("Content");
                xamlTypeInfo.AddMemberName("Depth");
                xamlTypeInfo.AddMemberName("HasChildren");
                xamlTypeInfo.AddMemberName("HasUnrealizedChildren");
                xamlTypeInfo.AddMemberName("IsExpanded");
                xamlTypeInfo.AddMemberName("Parent");
                // SetIsBindable is called in this case only, so TreeViewNode is the one entry in
                // the switch that carries that flag.
                xamlTypeInfo.SetIsBindable();
                xamlType = xamlTypeInfo;
            }
            break;
			// This second IList`1 entry has the same shape as case 96, with a null base, a
			// CollectionAdd callback and the stub flag. It differs only in its numbered delegates
			// and its table position.
			case 181:
            {
                // global::System.Collections.Generic.IList`1
                var xamlTypeInfo = new global::DraviNia.DraviNia_XamlTypeInfo.XamlUserType(this, typeName, type, null);
                xamlTypeInfo.StaticInitializer = new global::DraviNia.DraviNia_XamlTypeInfo.StaticInitializer(StaticInitializer_181_IList);
                xamlTypeInfo.CollectionAdd = new global::DraviNia.DraviNia_XamlTypeInfo.AddToCollection(VectorAdd_181_IList);
xamlTypeInfo.SetIsReturnTypeStub();
                xamlType = xamlTypeInfo;
            }
            break;
			}
            // The single exit point: the object built by the matched case, or the initial null
            // when no case label matched the index.
            return xamlType;
        }
    }
}
