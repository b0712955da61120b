/*
 * LiteDB record of an app version with its creation time, a single boolean reply, and a table-sync
 * request naming a table with filter column and condition arrays.
 */
using LiteDB;

namespace AIOTV2.Models
{
    public class SkipUpdateVersion
    {
        [BsonId]
        public ObjectId? Id { get; set; }
        public string? AppVersion { get; set; }
        public DateTime CreationTime { get; set; }
    }
    public class SkipVerInfo
    {
        public bool hasSkipVer { get; set; }
    }
    public class SyncDatabase
    {
        public string TableName { get; set; }
        public string[] FilterColumns { get; set; }
        public string[] FilterConditions { get; set; }
    }
}
