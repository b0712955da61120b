using LiteDB;
using System;

namespace AIOTV2.Models
{
    //To store offlineDaysRestrictionObj
    public class OfflineCheck
    {
        [BsonId]
        public ObjectId Id { get; set; }
        /// <summary>
        /// Stored as text and parsed when checking how long the app has been offline.
        /// </summary>
        public string LastOnlineDateTime { get; set; } //Converted to DateTime when checking offline/online, system hour independent

    }
}
