/*
 * LiteDB record of a printer model's media profiles with their commands and fields, plus requests
 * that configure a profile with name-value pairs or delete one by its key.
 */
using LiteDB;

namespace AIOTV2.Models
{
    public class MediaProfile
    {
        [BsonId]
        public ObjectId Id { get; set; }

        public string printerModel { get; set; }
        public int noOfMediaProfiles { get; set; }

        public Command[] commands { get; set; }
        public Field[] fields { get; set; }
    }

    public class ConfigureMediaProfile
    {
        public PrinterModel PrinterModel { get; set; }
        public ConfigValues[] ConfigValues { get; set; }
    }

    public class DeleteMediaProfile
    {
        public PrinterModel PrinterModel { get; set; }
        public int MediaProfileKey { get; set; }
    }
}
