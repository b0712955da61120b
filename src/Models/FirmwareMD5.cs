/*
 * LiteDB record pairing a firmware version with its MD5 hash and download time.
 */
using LiteDB;
using System;

namespace AIOTV2.Models
{
    public class FirmwareMD5
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public string FirmwareVer { get; set; }
        public string MD5 { get; set; }
        public DateTime DownloadDT { get; set; }
    }
}
