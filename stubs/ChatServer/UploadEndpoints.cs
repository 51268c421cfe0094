using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.StaticFiles;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: direct uploads. The upload grant API (/api/upload/oss/...) hands out a task with temporary
/// credentials scoped to one object; the object store (/oss/{bucket}/{key}) takes single PUTs and multipart uploads
/// signed with those credentials, as stubs/AlibabaCloud.OSS.V2 sends them (client setting OSS_ENDPOINT={this server}/oss),
/// and serves stored objects back to anyone by GET. Completed uploads are named by the https address in --OssPublicUrl,
/// else the server's https address, else https://{request host}.
/// </summary>
public static class UploadEndpoints
{
    public sealed record InitRequest(string? RequestId, string? Filename, long Size, string? Type);
    public sealed record CompleteBody(List<PartBody>? Parts);
    public sealed record PartBody(long? PartNumber, string? ETag);

    public static void MapUploadEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var publicUrl = app.Configuration["OssPublicUrl"];

        app.MapPost("/api/upload/oss/init", (InitRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (string.IsNullOrWhiteSpace(r.Filename) || r.Size < 0) return Api.Fail(400, "上传参数无效");
            if (!state.UploadTypes.Contains(r.Type ?? "")) return Api.Fail(400, "不支持的上传类型");
            if (r.Size > state.MaxUploadBytes) return Api.Fail(400, "文件过大，无法上传");
            // A repeated request id (the client retries) gets the task it already has.
            var task = state.UploadTasks.Values.FirstOrDefault(t => t.UserId == user.UserId && t.RequestId == r.RequestId && r.RequestId is { Length: > 0 });
            if (task is null)
            {
                var taskId = Guid.NewGuid().ToString("N");
                var name = string.Concat(Path.GetFileName(r.Filename.Replace('\\', '/')).Select(ch => char.IsControl(ch) || ch is '?' or '#' or '%' ? '_' : ch));
                task = new UploadTask
                {
                    TaskId = taskId, RequestId = r.RequestId ?? "", UserId = user.UserId, Size = r.Size,
                    ObjectKey = $"{r.Type!.ToLowerInvariant()}/{user.UserId}/{taskId[..12]}/{name}"
                };
                state.UploadTasks[taskId] = task;
            }
            return Api.Ok(Grant(state, task));
        }));

        app.MapPost("/api/upload/oss/{taskId}/credentials", (string taskId, HttpContext c) => state.Authorized(c, user =>
            FindTask(state, user, taskId) is { Status: "uploading" } task ? Api.Ok(Grant(state, task)) : Api.Fail(404, "上传任务不存在或已结束")));

        // The object must be in the store with the announced size before the task is confirmed.
        app.MapPost("/api/upload/oss/{taskId}/complete", (string taskId, HttpContext c) => state.Authorized(c, user =>
        {
            if (FindTask(state, user, taskId) is not { Status: "uploading" or "completed" } task) return Api.Fail(404, "上传任务不存在或已结束");
            var path = state.ObjectPath(task.ObjectKey);
            if (!File.Exists(path) || new FileInfo(path).Length != task.Size) return Api.Fail(400, "文件尚未上传完成");
            task.Status = "completed";
            var baseUrl = publicUrl ?? app.Urls.FirstOrDefault(u => u.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                ?? $"https://{c.Request.Host}";
            return Api.Ok(new { url = baseUrl.TrimEnd('/') + "/oss" + ObjectPath(state.Bucket, task.ObjectKey) });
        }));

        app.MapPost("/api/upload/oss/{taskId}/abort", (string taskId, string? uploadId, HttpContext c) => state.Authorized(c, user =>
        {
            if (FindTask(state, user, taskId) is not { } task) return Api.Fail(404, "上传任务不存在");
            if (uploadId is not null && state.MultipartUploads.Remove(uploadId, out var upload))
                foreach (var part in upload.PartETags.Keys) File.Delete(PartPath(state, uploadId, part));
            if (task.Status == "uploading") task.Status = "aborted";
            return Api.Ok();
        }));

        // ---------------- object store ----------------

        app.MapGet("/oss/{bucket}/{**key}", (string bucket, string key) =>
        {
            var path = state.ObjectPath(key);
            // Real OSS answers a missing bucket with NoSuchBucket, and serves an object without a
            // signature only when its ACL allows public read; this stub answers NoSuchKey for any
            // other bucket and serves every stored object to anyone.
            if (bucket != state.Bucket || !File.Exists(path)) return StoreError(404, "NoSuchKey", "对象不存在");
            var type = new FileExtensionContentTypeProvider().TryGetContentType(key, out var known) ? known : MediaTypeNames.Application.Octet;
            return Results.File(path, type, enableRangeProcessing: true);
        });

        app.MapPut("/oss/{bucket}/{**key}", async (string bucket, string key, int? partNumber, string? uploadId, HttpContext c) =>
        {
            if (CheckSignature(state, c, bucket, key) is { } refused) return refused;
            string target;
            lock (state.Gate)
            {
                if (uploadId is null) target = state.ObjectPath(key);
                else if (!state.MultipartUploads.TryGetValue(uploadId, out var upload) || partNumber is not (>= 1 and <= 10000))
                    return StoreError(404, "NoSuchUpload", "分片上传不存在");
                else target = PartPath(state, uploadId, partNumber.Value);
            }
            var temp = target + "." + Guid.NewGuid().ToString("N");
            await using (var file = File.Create(temp)) await c.Request.Body.CopyToAsync(file, c.RequestAborted);
            string etag;
            await using (var written = File.OpenRead(temp)) etag = $"\"{Convert.ToHexString(await MD5.HashDataAsync(written))}\"";
            File.Move(temp, target, true);
            lock (state.Gate)
            {
                if (uploadId is not null && state.MultipartUploads.TryGetValue(uploadId, out var upload)) upload.PartETags[partNumber!.Value] = etag;
            }
            c.Response.Headers.ETag = etag;
            return Results.Ok();
        });

        app.MapPost("/oss/{bucket}/{**key}", async (string bucket, string key, string? uploadId, HttpContext c) =>
        {
            if (CheckSignature(state, c, bucket, key) is { } refused) return refused;
            if (c.Request.Query.ContainsKey("uploads"))
            {
                // Real OSS answers InitiateMultipartUpload with an XML
                // InitiateMultipartUploadResult; this stub answers JSON holding uploadId.
                var upload = new MultipartUpload { UploadId = Guid.NewGuid().ToString("N"), TaskId = TaskOf(state, c)!.TaskId };
                lock (state.Gate) state.MultipartUploads[upload.UploadId] = upload;
                return Results.Json(new { uploadId = upload.UploadId });
            }

            // Real OSS takes the CompleteMultipartUpload part list as an XML body and accepts part
            // numbers with gaps as long as they ascend; this stub reads JSON and wants exactly
            // parts 1 to n.
            var body = await c.Request.ReadFromJsonAsync<CompleteBody>(c.RequestAborted);
            MultipartUpload? pending;
            lock (state.Gate) state.MultipartUploads.TryGetValue(uploadId ?? "", out pending);
            if (pending is null) return StoreError(404, "NoSuchUpload", "分片上传不存在");
            var parts = body?.Parts ?? [];
            // The parts listed must be the uploaded ones, in order, each with the ETag the store gave it.
            for (var i = 0; i < parts.Count; i++)
            {
                if (parts[i].PartNumber != i + 1 || !pending.PartETags.TryGetValue(i + 1, out var etag) || etag != parts[i].ETag)
                    return StoreError(400, "InvalidPart", "分片列表与已上传分片不一致");
            }
            var temp = state.ObjectPath(key) + "." + Guid.NewGuid().ToString("N");
            await using (var file = File.Create(temp))
            {
                for (var i = 1; i <= parts.Count; i++)
                {
                    await using var part = File.OpenRead(PartPath(state, pending.UploadId, i));
                    await part.CopyToAsync(file, c.RequestAborted);
                }
            }
            File.Move(temp, state.ObjectPath(key), true);
            lock (state.Gate) state.MultipartUploads.Remove(pending.UploadId);
            foreach (var part in pending.PartETags.Keys) File.Delete(PartPath(state, pending.UploadId, part));
            return Results.Ok();
        });
    }

    private static object Grant(ServerState state, UploadTask task)
    {
        var credential = state.IssueUploadCredential(task);
        return new
        {
            taskId = task.TaskId, bucket = state.Bucket, objectKey = task.ObjectKey,
            endpoint = "https://oss-accelerate.aliyuncs.com/", region = "cn-hangzhou",
            accessKeyId = credential.AccessKeyId, accessKeySecret = credential.AccessKeySecret,
            securityToken = credential.SecurityToken, expiration = credential.Expiration,
            partSize = 8 * 1024 * 1024, parallelism = 4
        };
    }

    private static UploadTask? FindTask(ServerState state, User user, string taskId) =>
        state.UploadTasks.TryGetValue(taskId, out var task) && task.UserId == user.UserId ? task : null;

    private static UploadTask? TaskOf(ServerState state, HttpContext c)
    {
        var token = c.Request.Headers["x-oss-security-token"].ToString();
        lock (state.Gate) return state.UploadTasks.Values.FirstOrDefault(t => t.Credentials.Any(k => k.SecurityToken == token));
    }

    private static string ObjectPath(string bucket, string key) =>
        $"/{Uri.EscapeDataString(bucket)}/{string.Join('/', key.Split('/').Select(Uri.EscapeDataString))}";

    private static string PartPath(ServerState state, string uploadId, int part) => Path.Combine(state.ObjectRoot, $"{uploadId}.part{part}");

    /// <summary>
    /// Accepts a write only with a current token of an open task whose object is this one, signed with that token's
    /// secret over method, path and date.
    /// </summary>
    private static IResult? CheckSignature(ServerState state, HttpContext c, string bucket, string key)
    {
        var token = c.Request.Headers["x-oss-security-token"].ToString();
        var authorization = c.Request.Headers.Authorization.ToString();
        var date = c.Request.Headers["x-oss-date"].ToString();
        lock (state.Gate)
        {
            var task = state.UploadTasks.Values.FirstOrDefault(t => t.Credentials.Any(k => k.SecurityToken == token));
            var credential = task?.Credentials.First(k => k.SecurityToken == token);
            if (task is null || credential is null) return StoreError(403, "InvalidSecurityToken", "临时凭证无效");
            if (credential.Expiration <= DateTimeOffset.UtcNow) return StoreError(403, "SecurityTokenExpired", "临时凭证已过期");
            if (task.Status != "uploading" || bucket != state.Bucket || key != task.ObjectKey) return StoreError(403, "AccessDenied", "凭证不允许写入该对象");
            // Real OSS V1 signs with HMAC-SHA1 over verb, Content-MD5, Content-Type, date, the
            // x-oss- headers and the resource; this stub checks HMAC-SHA256 over method, escaped
            // path and x-oss-date only.
            var expected = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(credential.AccessKeySecret),
                Encoding.UTF8.GetBytes($"{c.Request.Method}\n{ObjectPath(bucket, key)}\n{date}")));
            if (authorization != $"OSS {credential.AccessKeyId}:{expected}") return StoreError(403, "SignatureDoesNotMatch", "签名不匹配");
        }
        return null;
    }

    /// <summary>
    /// Real OSS error bodies are XML Error documents; this stub sends JSON with code and message.
    /// </summary>
    private static IResult StoreError(int status, string code, string message) => Results.Json(new { code, message }, statusCode: status);
}
