/*
 * Authentication shapes: an account profile, a token set of access token, expiry and refresh
 * token, and an email paired with an authentication code. The first two use snake_case property
 * names, which a serializer matches to JSON keys spelled the same way.
 */
namespace AIOTV2.Models
{
    public class DalvaFenAuthAccount
    {
        public string? user_id { get; set; }
        public string? account_name { get; set; }
        public string? department { get; set; }
        public string? phone_number { get; set; }
        public string? language_cd { get; set; }
        public string? company_id { get; set; }
        public string? company_name { get; set; }
        public string? group_id { get; set; }
        public string? group_name { get; set; }
        public string? country_cd { get; set; }
        public string? timezone_id { get; set; }
        public string? gmc_location_id { get; set; }
        public string? auth_cd {get;set;}
    }

    public class DALVAFENAuthDTO
    {
        public string? access_token { get; set; }
        public string? access_token_expires { get; set; }
        public string? refresh_token { get; set; }
    }

    /// <summary>
    /// Email and AuthenticationCode are non-nullable but have no initializer, so they stay null
    /// unless a binder or caller sets them.
    /// </summary>
    public class UserAuthentication{
        public string Email {get;set;}
        public string AuthenticationCode{get;set;}
    }
}
