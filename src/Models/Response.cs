/*
 * Response shapes, nested inside Response like the request classes. AIOT_API_Response is a general
 * envelope: a code, a message, the API name, the raw request, three reserved strings and a dynamic
 * ResponseObj whose type can differ per call. The other classes hold the fields of specific
 * replies. Most of them end with an error_message string, and several pair it with an int status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static AIOTV2.Models.Request;

namespace AIOTV2.Models
{
    public class Response
    {
        public class AIOT_API_Response
        {
            public string ResponseCode { get; set; }
            public string ResponseMessage { get; set; }
            public string APIName { get; set; }
            public string RawRequest { get; set; }
            public string ReservedField1 { get; set; }
            public string ReservedField2 { get; set; }
            public string ReservedField3 { get; set; }
            /// <summary>
            /// ResponseObj is dynamic, so anything can be stored in it and member access is
            /// resolved only at run time.
            /// </summary>
            public dynamic? ResponseObj { get; set; }
        }

        public class Authentication
        {
            public int status { get; set; }
            public string login_id { get; set; }           
            public string access_token { get; set; }
            public string connection_string { get; set; }
            /// <summary>
            /// These two options are ints rather than bools, so they keep whatever number they were
            /// given.
            /// </summary>
            public int use_file_notifications { get; set; }
            public int use_print_histories { get; set; }
            public string session_id { get; set; }
            public string error_message { get; set; }
        }

        public class GetAppsList
        {
            public int status { get; set; }  
            public int count { get; set; }
            /// <summary>
            /// data has no initializer; an empty or failed reply may leave it null.
            /// </summary>
            public List<AppData> data { get; set; }
            //For local storage of data
            public IEnumerable<PrinterSeries> printerSeries { get; set; }
            /// <summary>
            /// fileNameList is a plain string list with no initializer.
            /// </summary>
            public List<string> fileNameList { get; set; }
            public string error_message { get; set; }
        }

        public class DownloadBegin
        {
            public int id { get; set; }
            public int status { get; set; }
            public string url { get; set; }
            public string fwPath { get; set; }
            public string error_message { get; set; }
        }

        public class AppData
        {
            public int id { get; set; }
            public int kind { get; set; }
            public int file_delivery_division { get; set; }
            public string name { get; set; }
            public string version { get; set; }
            public string extension { get; set; }
            public string filename { get; set; }
            /// <summary>
            /// filesize and md5_checksum are strings, so any comparison or arithmetic needs parsing
            /// first.
            /// </summary>
            public string filesize { get; set; }
            public string md5_checksum { get; set; }
            /// <summary>
            /// from, to, registered_at and updated_at are nullable, so missing dates stay null
            /// instead of becoming DateTime.MinValue.
            /// </summary>
            public DateTime? from { get; set; }
            public DateTime? to { get; set; }
            public int in_advance { get; set; }
            public string use { get; set; }
            public string summary { get; set; }
            public int show_create { get; set; }
            public int show_update { get; set; }
            public string memo1 { get; set; }
            public string memo2 { get; set; }
            public string memo3 { get; set; }
            public DateTime? registered_at { get; set; }
            public string registered_by { get; set; }
            public DateTime? updated_at { get; set; }
            public string updated_by { get; set; }
            public string directory { get; set; }
            public string download_url { get; set; }            
        }

        public class PrtDisCustResponse
        {
            public bool isSuccess { get; set; }
            /// <summary>
            /// isRestartRequired is separate from isSuccess, so a successful result can still
            /// report that a restart is needed.
            /// </summary>
            public bool isRestartRequired { get; set; }
            public string? message { get; set; }
        }

        public class UnitConverterResponse
        {
            /// <summary>
            /// result is a decimal, which avoids binary floating-point rounding in the converted
            /// value.
            /// </summary>
            public decimal result { get; set; }
            public string error_message { get; set; }
        }

        public class Win32PrinterResponse
        {
            public List<PrinterDriver> driverList { get; set; }
            public string error_message { get; set; }
        }

        public class PrinterDriver
        {
            public string DeviceID { get; set; }
            public string? DriverName { get; set; }
            public string? DisplayName { get; set; }
        }

        public class NetworkInterfaceListResponse
        {
            public List<Classes.InfInfo> infInfoList { get; set; }
            /// <summary>
            /// broadcastList is a non-generic ArrayList, so its items come out as object and must
            /// be cast.
            /// </summary>
            public ArrayList broadcastList { get; set; }
            public string error_message { get; set; }
        }

        public class AccessRightsResponse
        {
            /// <summary>
            /// Each AccessRight pairs a module ID with an email, both held as strings.
            /// </summary>
            public List<AccessRight> accessRightsList { get; set; }
            public string error_message { get; set; }
        }

        public class AccessRight
        {
            public string moduleID { get; set; }
            public string email { get; set; }
        }
    }
}
