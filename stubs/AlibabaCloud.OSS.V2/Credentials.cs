// Stand-in for the Aliyun OSS SDK's credential types (see Client.cs): temporary STS credentials and their provider.
namespace AlibabaCloud.OSS.V2.Credentials;

public sealed class Credentials(string accessKeyId, string accessKeySecret, string securityToken, DateTime? expiration)
{
    public string AccessKeyId { get; } = accessKeyId;
    public string AccessKeySecret { get; } = accessKeySecret;
    public string SecurityToken { get; } = securityToken;
    public DateTime? Expiration { get; } = expiration;
}

public interface ICredentialsProvider
{
    Credentials GetCredentials();
}

/// <summary>Asks the delegate for the credentials before every request, so a refreshed grant is used at once.</summary>
public sealed class CredentialsProviderFunc(CredentialsProviderFunc.GetCredentialsFunc func) : ICredentialsProvider
{
    public delegate Credentials GetCredentialsFunc();

    public Credentials GetCredentials() => func();
}
