/*
 * LiteDB document linking one user type to a list of function keys, each key wrapped in its own
 * object.
 */
using LiteDB;
namespace AIOTV2.Models
{
    public class UACFunctionList
    {
        [BsonId]
        public ObjectId? Id { get; set; }
        public string? UserType { get; set; }
        public List<UACFunctionKey>? FunctionList { get; set; }
    }

    public class UACFunctionKey
    {
        public string? functionKey { get; set; }
    }
}
