/*
 * LiteDB document wrapping a single AppPreference object under its own ObjectId key.
 */
using Newtonsoft.Json;
using LiteDB;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes;

namespace AIOTV2.Models
{
    public class AppPreferences
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public AppPreference appPreference { get; set; }
    }
}
