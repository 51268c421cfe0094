// Stand-in for the Aliyun OSS SDK's retry types (see Client.cs): how often and how long to wait on transient faults.
namespace AlibabaCloud.OSS.V2.Retry;

public interface IRetryer
{
    bool ShouldRetry(int attempt);
    TimeSpan Delay(int attempt);
}

/// <summary>Up to three attempts, waiting 200 ms, then 400 ms, capped at 20 s.</summary>
public sealed class ExponentialBackoff : IRetryer
{
    private static readonly ExponentialBackoff Instance = new();

    public static ExponentialBackoff Shared() => Instance;

    public bool ShouldRetry(int attempt) => attempt < 3;

    public TimeSpan Delay(int attempt) => TimeSpan.FromMilliseconds(Math.Min(20000, 200 * (1 << (attempt - 1))));
}
