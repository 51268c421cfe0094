/*
 * Holds a mutable upload grant for one object: bucket, key, endpoint, region, a key pair with
 * security token and expiry, plus upload tuning defaulting to 4 MiB parts and parallelism 4.
 */
namespace DraviNia.Models;

public sealed class OssUploadGrant
{
    public string TaskId { get; set; } = "";
    public string Bucket { get; set; } = "";
    public string ObjectKey { get; set; } = "";
    public string Endpoint { get; set; } = "";
    public string Region { get; set; } = "";
    public string AccessKeyId { get; set; } = "";
    public string AccessKeySecret { get; set; } = "";
    public string SecurityToken { get; set; } = "";
    public DateTimeOffset Expiration { get; set; }
    public int PartSize { get; set; } = 4 * 1024 * 1024;
    public int Parallelism { get; set; } = 4;
}
