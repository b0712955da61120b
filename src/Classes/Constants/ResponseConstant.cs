/*
 * Result codes grouped by a three-letter prefix and a three-digit number, such as GEN001 or
 * UMF003. Every value is distinct, so a code identifies a single constant; new codes should keep
 * that true.
 */
namespace AIOTV2.Classes.Constants
{
    /// <summary>
    /// The constants are internal const, so their values are compiled into each use site within
    /// this assembly and are not visible outside it.
    /// </summary>
    public class ResponseConstant
    {
        //GENERIC
        internal const string Generic_Success = "GEN000";
        /// <summary>
        /// Codes within a group are numbered upward from 001, with 000 used only for
        /// Generic_Success here.
        /// </summary>
        internal const string Server_Internal_Error = "GEN001";
        internal const string CSharp_Exception = "GEN002";
        internal const string Invalid_VO = "GEN003";
        internal const string No_Internet_Access = "GEN004";
        internal const string WebRequest_Exception = "GEN005";
        internal const string Biz_Rule_Conflict = "GEN006";
        internal const string Request_In_Progress = "GEN007";
        internal const string Printer_Continuous_No_Response = "GEN008";


        //USER MANAGER
        internal const string Invalid_User_Or_Password = "UMF001";
        internal const string Duplicate_Email = "UMF002";
        internal const string User_Not_Found = "UMF003";
        internal const string Invalid_Authentication_Code = "UMF004";
        internal const string Expired_Authentication_Code = "UMF005";
        internal const string User_Already_Exists = "UMF006";

        //FILE MANAGER
        internal const string File_Size_Exceeded = "FMF001";
        internal const string MD5_Error = "FMF002";
        internal const string Invalid_File_Extension = "FMF003";
        internal const string File_Not_Found = "FMF004";
        internal const string File_Content_Error = "FMF005";


        //SBPL MANAGER
        //SBPL = Sato Buffer Printer Language
        internal const string SBPL_Command_Error = "SBP001";
        internal const string SBPL_Response_Empty = "SBP002";
        internal const string SBPL_Response_Error = "SBP003";
        internal const string SBPL_Response_Incomplete = "SBP004";

        //FONT TOOL
        internal const string Font_Exist = "FTU001";

        //GRAPHIC TOOL
        internal const string GraphicID_Exist = "GHU001";
        internal const string BMP_IsNull = "GHU002";

        //APPLICATION LOGGING
        internal const string App_Logging_IsEmpty = "ALE001";

        //MASS APPLY
        internal const string Generic_Completed = "MAL000";
        /// <summary>
        /// Shares the 000 to 002 numbering style of the generic group, but under its own MAL
        /// prefix.
        /// </summary>
        internal const string Mass_Apply_Resuming = "MAL001";
        internal const string Mass_Apply_Resources_Busy = "MAL002";

        /// <summary>
        /// This group has no heading comment; its members are tied together only by the shared SIA
        /// prefix.
        /// </summary>
        internal const string USB_SERIAL_NO_RESPONSE = "SIA001";
        internal const string USB_SERIAL_NO_SERIAL = "SIA002";
        internal const string PRINTER_NOT_REGISTERED = "SIA003";


        //DATABASE MANAGER
        internal const string LiteDB_Exception = "DBM001";
    }
}
