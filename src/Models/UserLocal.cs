/*
 * LiteDB copy of a user holding every User field except Password, plus an ObjectId key and an
 * IsReadyToSync flag. As in User, token expiry and timestamps are kept as strings.
 */
using LiteDB;

namespace AIOTV2.Models
{
    public class UserLocal
    {
        [BsonId]
        public ObjectId? Id { get; set; }
        public string? Email { get; set; }
        public string? Name { get; set; }
        public string? External_Type {get;set;}
        public string? External_Id {get;set;}
        public string? ImageUrl {get;set;}
        public string? CompanyName {get;set;}
        public string? ContactNumber {get;set;}
        public string? Access_Token {get;set;}
        public string? Refresh_Token {get;set;}
        public string? Access_Token_Expires {get;set;}
        public string? Auth_Cd {get;set;}
        /// <summary>
        /// A new object starts with this flag false until code sets it.
        /// </summary>
        public bool IsReadyToSync {get;set;}
        public string? CreatedDateTime { get; set; }
        public string? UpdatedDateTime { get; set; }
    }
}
