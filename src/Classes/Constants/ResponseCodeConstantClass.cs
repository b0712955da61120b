namespace AIOTV2.Classes.Constants
{
    /// <summary>
    /// The response codes under the short names that CloneConfigController uses; ResponseConstant
    /// holds the same codes.
    /// </summary>
    public static class ResponseCodeConstantClass
    {
        public const string GEN000 = ResponseConstant.Generic_Success;
        public const string GEN002 = ResponseConstant.CSharp_Exception;
        public const string SBP002 = ResponseConstant.SBPL_Response_Empty;
        public const string SBP003 = ResponseConstant.SBPL_Response_Error;
        public const string SBP004 = ResponseConstant.SBPL_Response_Incomplete;
    }
}
