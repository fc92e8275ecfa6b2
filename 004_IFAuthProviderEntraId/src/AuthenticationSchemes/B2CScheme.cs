/*
 * Holds fixed settings for one B2C tenant: its name, client ID, requested scopes and user-flow
 * policy names. B2CAuthAuthorityProvider turns a tenant name and one policy into an authority, and
 * PolicySignInROPC names a username/password flow.
 */
namespace IF.Auth.Provider.EntraId.AuthenticationSchemes
{
    public static class B2CScheme
    {
        public const string TenantName = "exampletenant";

        public const string ClientId = "YOUR_B2C_CLIENT_ID";

        public static readonly string[] Scopes =
        {
            "openid", "profile", "offline_access",
            "https://exampletenant.onmicrosoft.example/YOUR_B2C_CLIENT_ID/member"
        };

        public const string PolicySignIn = "B2C_1_si";

        public const string PolicySignInROPC = "B2C_1_siropc";

        public const string PolicySignUpSignIn = "B2C_1_susi";

        public const string PolicyEditProfile = "B2C_1_edit_profile";

        public const string PolicyResetPassword = "B2C_1_reset";
    }
}
