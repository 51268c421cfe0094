namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel : ObservableObject, IDisposable
{
    // ---------------- 聊天记录备份 ----------------

    /// <summary>
    /// 将当前账号的全部聊天记录导出为 JSON 文件并上传备份。
    /// 返回备份下载链接。
    /// </summary>
    public async Task<string?> BackupChatHistoryAsync()
    {
        if (CurrentUser == null)
        {
            throw new InvalidOperationException("请先登录后再备份聊天记录。");
        }

        var tempDir = Path.GetTempPath();
        var fileName = $"pelnorio-chat-backup-{CurrentUser.UserId}-{DateTimeOffset.Now:yyyyMMddHHmmss}.json";
        var exportPath = Path.Combine(tempDir, fileName);

        try
        {
            await _chatRepository.ExportBackupAsync(exportPath);

            var result = await _api.UploadBackupAsync(exportPath, _sessionCts.Token);
            ShowInfo("聊天记录已备份");
            return result?.BackupUrl;
        }
        finally
        {
            // The exported copy of the whole history is not kept once it is uploaded or failed.
            File.Delete(exportPath);
        }
    }

    /// <summary>
    /// 用备份文件替换当前账号的本地聊天记录，然后重新加载会话列表。
    /// </summary>
    public async Task RestoreChatHistoryAsync(string backupPath)
    {
        await _chatRepository.ImportBackupAsync(backupPath);
        ResetSelectedConversation();
        Conversations.Clear();
        await LoadLocalConversationsAsync();
        ShowInfo("聊天记录已恢复");
    }
}
