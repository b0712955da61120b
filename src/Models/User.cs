/*
 * User profile transfer object with identity, password, external login type and id, contact
 * details, token fields and timestamps, all as nullable strings. Token expiry and timestamps stay
 * as text, and nothing here parses or validates them.
 */
namespace AIOTV2.Models
{
    public class User
    {
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? Password { get; set; }
        public string?External_Type { get; set; }
        public string? External_Id { get; set; }
        public string? ImageUrl { get; set; }
        public string? CompanyName { get; set; }
        public string? ContactNumber { get; set; }
        public string? Access_Token { get; set; }
        public string? Refresh_Token { get; set; }
        public string? Access_Token_Expires { get; set; }
        public string? Auth_Cd { get; set; }
        public string? CreatedDateTime { get; set; }
        public string? UpdatedDateTime { get; set; }
    }
}
