/*
 * String values that SetPrinterStatus stores in a status's authenticationEnabled and
 * authenticationStatus fields, and that the lock and login checks in PrinterUtil compare against
 * by exact match.
 */
namespace AIOTV2.Classes.Constants
{
    public class PrinterStatusConstant
    {
        public const string PENDING = "pending";
        public const string NOT_USING_AUTHENTICATION = "not_using_authentication";
        public const string AUTHENTICATION_ENABLED = "authentication_enabled";
        public const string AUTHENTICATION_DISABLED = "authentication_disabled";
        public const string LOGGED_OUT = "logged_out";
        public const string LOGGED_IN_MANAGER = "logged_in_manager";
        public const string LOGGED_IN_SERVICE = "logged_in_service";
        public const string LOGGED_IN_FACTORY = "logged_in_factory";
    }
}
