using Daldevel.RemoteDesktopManager.Kernel;
using OtpNet;
using TwoFactorServices;

namespace Daldevel.RemoteDesktopManager.Business;

public enum TwoFactorAuthenticationType
{
    None,
    GoogleAuthenticator,
    Yubikey,
    Duo
}

/// <summary>
/// A user's second factor: its type, and what checking it needs.
/// </summary>
public class TwoFactorInfo
{
    public TwoFactorAuthenticationType AuthenticationType { get; set; }

    public bool IsConfigured { get; set; }

    /// <summary>
    /// The base-32 secret shared with the authenticator app.
    /// </summary>
    public string Secret { get; set; }

    public string DuoApiHostname { get; set; }

    public string DuoIntegrationKey { get; set; }

    public string DuoSecretKey { get; set; }

    public string DuoUsername { get; set; }
}

public abstract class BaseTwoFactorDescriptor
{
    public abstract TwoFactorAuthenticationType AuthenticationType { get; }

    public abstract string Name { get; }

    public abstract bool ValidateDataSourceMode(TwoFactorInfo info);
}

public class NoTwoFactorDescriptor : BaseTwoFactorDescriptor
{
    public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.None;

    public override string Name => "None";

    public override bool ValidateDataSourceMode(TwoFactorInfo info) => true;
}

/// <summary>
/// A time-based one-time code (RFC 6238) from an authenticator app.
/// </summary>
public class GoogleAuthenticatorTwoFactorDescriptor : BaseTwoFactorDescriptor
{
    public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.GoogleAuthenticator;

    public override string Name => "Authenticator App";

    public override bool ValidateDataSourceMode(TwoFactorInfo info)
    {
        var code = UIService.PromptTwoFactorCode(Name);
        return !string.IsNullOrEmpty(code) && new Totp(Base32Encoding.ToBytes(info.Secret)).VerifyTotp(code.Trim(), out _, VerificationWindow.RfcSpecifiedNetworkDelay);
    }
}

/// <summary>
/// A one-time password that the key types, checked by Yubico's online service.
/// </summary>
public class YubikeyTwoFactorDescriptor : BaseTwoFactorDescriptor
{
    public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.Yubikey;

    public override string Name => "Yubikey";

    public override bool ValidateDataSourceMode(TwoFactorInfo info)
    {
        var otp = UIService.PromptTwoFactorCode(Name);
        return !string.IsNullOrEmpty(otp) && YubicoCloud.Verify(otp.Trim());
    }
}

/// <summary>
/// A push to the user's phone through Duo's online service.
/// </summary>
public class DuoTwoFactorDescriptor : BaseTwoFactorDescriptor
{
    public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.Duo;

    public override string Name => "Duo";

    public override bool ValidateDataSourceMode(TwoFactorInfo info)
    {
        return DuoAuthApi.Push(info.DuoApiHostname, info.DuoIntegrationKey, info.DuoSecretKey, info.DuoUsername);
    }
}
