/*
 * Abstracts a multi-step upload. BeginAsync requests a grant for a file of the given name, size
 * and type, and RefreshAsync gets a fresh grant by task id. The upload ends with CompleteAsync,
 * which returns a string, or with AbortAsync, which also needs the upload id.
 */
using System.Threading;
using System.Threading.Tasks;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>设备 API 包装层使用的上传接口抽象。</summary>
internal interface IOssUploadApi
{
    Task<OssUploadGrant> BeginAsync(
        string requestId, string filename, long size, string type, CancellationToken token);
    Task<OssUploadGrant> RefreshAsync(string taskId, CancellationToken token);
    Task<string> CompleteAsync(string taskId, CancellationToken token);
    Task AbortAsync(string taskId, string uploadId, CancellationToken token);
}
