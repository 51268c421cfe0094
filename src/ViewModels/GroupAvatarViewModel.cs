/*
 * Shows a group's avatar, reading everything from a GroupDetailViewModel, and lets a user who may
 * edit that group replace it. ChangeAvatarAsync picks a file, uploads it to get a URL, then hands
 * the URL to the group view model to save. Success is judged by whether the group's avatar now
 * equals the uploaded URL, because the group's update reports failures through its own Status
 * rather than throwing.
 */
using DraviNia.Services;

namespace DraviNia.ViewModels;

/// <summary>
/// The group's avatar, large, and for the owner or an admin a button that picks an image,
/// uploads it and sets it as the group's avatar.
/// </summary>
public sealed class GroupAvatarViewModel : ObservableObject
{
    private readonly GroupDetailViewModel _group;
    private readonly FilePickerService _filePicker = new();
    private bool _isUploading;
    private bool _hasError;
    private string _status = "";

    public GroupAvatarViewModel(GroupDetailViewModel group)
    {
        _group = group;
        // Disabled while an upload and save are in progress.
        ChangeAvatarCommand = new AsyncRelayCommand(ChangeAvatarAsync, () => CanEdit && !IsUploading);
    }

    /// <summary>
    /// These pass through to the group view model. After an avatar change only AvatarUrl and
    /// HasAvatar are re-raised here.
    /// </summary>
    public string GroupName => _group.DisplayName;
    public string Initial => _group.Initial;
    public string AvatarColorKey => _group.AvatarColorKey;
    public string? AvatarUrl => _group.AvatarUrl;
    public bool HasAvatar => !string.IsNullOrWhiteSpace(AvatarUrl);
    public bool CanEdit => _group.CanEdit;
    public AsyncRelayCommand ChangeAvatarCommand { get; }

    public bool IsUploading
    {
        get => _isUploading;
        private set
        {
            if (SetProperty(ref _isUploading, value)) ChangeAvatarCommand.RaiseCanExecuteChanged();
        }
    }

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public string Status
    {
        get => _status;
        private set
        {
            if (SetProperty(ref _status, value)) OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    private async Task ChangeAvatarAsync()
    {
        var filePath = await _filePicker.PickImageFilePathAsync();
        // A cancelled or empty pick returns before anything is marked as uploading.
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        IsUploading = true;
        try
        {
            var avatarUrl = await _group.ShellViewModel.Api.UploadDirectAsync(filePath, "avatar", _group.ShellViewModel.SessionToken);
            // An empty URL from the upload counts as a failure, so it never reaches the group
            // update.
            if (string.IsNullOrWhiteSpace(avatarUrl))
                throw new InvalidOperationException("头像上传成功，但服务端没有返回头像地址。");
            await _group.UpdateAvatarAsync(avatarUrl);
            // UpdateAvatarAsync catches its own errors, writes its own Status and leaves Detail
            // unchanged. A mismatch here means the save didn't take effect, so the group's message
            // is shown.
            HasError = _group.AvatarUrl != avatarUrl;
            Status = HasError ? _group.Status : "群头像已更新";
            OnPropertyChanged(nameof(AvatarUrl));
            OnPropertyChanged(nameof(HasAvatar));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            HasError = true;
            Status = "更换群头像失败：" + exception.Message;
        }
        finally
        {
            IsUploading = false;
        }
    }
}
