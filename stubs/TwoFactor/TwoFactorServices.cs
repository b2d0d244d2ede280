// Stand-ins for the online services that check a Yubikey one-time password and send a Duo push.
// They are sign-in services and are not rebuilt: each request is printed and refused.
namespace TwoFactorServices
{
    public static class YubicoCloud
    {
        public static bool Verify(string otp)
        {
            Console.WriteLine("[yubico] verify {0}: refused", otp);
            return false;
        }
    }

    public static class DuoAuthApi
    {
        public static bool Push(string apiHostname, string integrationKey, string secretKey, string username)
        {
            Console.WriteLine("[duo] push to {0} at {1}: refused", username, apiHostname);
            return false;
        }
    }
}
