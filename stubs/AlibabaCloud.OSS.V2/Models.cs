// Stand-in for the Aliyun OSS SDK's request and result models (see Client.cs); only the members OssDirectUploader uses
// plus the ETag the store answers with.
namespace AlibabaCloud.OSS.V2.Models;

public sealed class PutObjectRequest
{
    public string? Bucket { get; set; }
    public string? Key { get; set; }
    public Stream? Body { get; set; }
    public ProgressFunc? ProgressFn { get; set; }
}

public sealed class PutObjectResult
{
    public string? ETag { get; set; }
}

public sealed class InitiateMultipartUploadRequest
{
    public string? Bucket { get; set; }
    public string? Key { get; set; }
}

public sealed class InitiateMultipartUploadResult
{
    public string? UploadId { get; set; }
}

public sealed class UploadPartRequest
{
    public string? Bucket { get; set; }
    public string? Key { get; set; }
    public string? UploadId { get; set; }
    public long? PartNumber { get; set; }
    public Stream? Body { get; set; }
    public long? ContentLength { get; set; }
    public ProgressFunc? ProgressFn { get; set; }
}

public sealed class UploadPartResult
{
    public string? ETag { get; set; }
}

public sealed class UploadPart
{
    public long? PartNumber { get; set; }
    public string? ETag { get; set; }
}

public sealed class CompleteMultipartUpload
{
    public List<UploadPart>? Parts { get; set; }
}

public sealed class CompleteMultipartUploadRequest
{
    public string? Bucket { get; set; }
    public string? Key { get; set; }
    public string? UploadId { get; set; }
    public CompleteMultipartUpload? CompleteMultipartUpload { get; set; }
}

public sealed class CompleteMultipartUploadResult
{
    public string? ETag { get; set; }
}
