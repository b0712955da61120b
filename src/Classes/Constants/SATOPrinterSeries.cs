/*
 * Holds printer series display strings as public static fields and groups some of them into two
 * arrays: a public one holding the two SXR names and a private one of 52 names. Everything is
 * static, so no instance is needed and the values are shared across the process. Static field
 * initializers run in declaration order, and both arrays come after the name fields, so each array
 * element is the string that field held when the type was initialized.
 */
using log4net;

namespace AIOTV2.Classes.Constants
{
    public class SATOPrinterSeries
    {
        public static string[] SupportedPrinters;
        /// <summary>
        /// Empty; all data is static, so an instance carries no state of its own and creating one
        /// changes nothing.
        /// </summary>
        public SATOPrinterSeries()
        {
        }

        /// <summary>
        /// Inside a static field initializer GetCurrentMethod returns the type's static
        /// initializer, so DeclaringType is SATOPrinterSeries and the logger is named after this
        /// class.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region printer series names long
        /// <summary>
        /// These fields are static but neither const nor readonly, so any code can reassign them at
        /// run time; the arrays below keep the references taken at initialization and do not follow
        /// such changes. The text does not always match the field name, e.g. LTSeries holds "LT408"
        /// and NEXUSSeries holds "EP18-CXP", so rely on the value rather than the name.
        /// </summary>
        public static string CG2Series = "CG2 Series";
        public static string CG4Series = "CG4 Series";
        public static string CLSERIES = "CL Series";
        public static string LCSERIES = "LC Series";
        public static string CL6Series = "CL6xx Series";
        public static string CL6PlusSeries = "CL6Plus Series";
        public static string GTSeries = "GT Series";
        public static string GLSeries = "GL Series";
        public static string CTSeries = "CT Series";
        public static string MB200I = "MB200i";
        public static string MB400I = "MB400i";
        public static string LMSeries = "LM Series";
        public static string LTSeries = "LT408";
        public static string S84Series = "S84 Series";
        public static string M84PROSeries = "M84Pro Series";
        public static string M84xxSESeries = "M84xxSe Series";
        public static string M10ESeries = "M-10e";
        public static string DR308e = "DR308e";
        public static string TG3Series = "TG3 Series";
        public static string D5Series = "D5 Series";
        public static string TH2Series = "TH2 Series";
        public static string GY412 = "GY412";
        public static string GZSeries = "GZ Series";
        public static string UNKNOWN = "Unknown";
        public static string CZ4Series = "CZ4 Series";
        public static string HR2Series = "HR2 Series";
        public static string CW4Series = "CW4 Series";
        public static string MB410I = "MB410i";
        public static string CXSeries = "CX Series";
        public static string XLSeries = "XL Series";
        public static string OKIT400Series = "OKIT400 Series";
        public static string OKIT410Series = "OKIT410 Series";
        public static string LE8Series = "LE8xx Series";
        public static string M59Series = "M5900RVe Series";
        public static string CL4NXSeries = "CL4NX Series";
        public static string CL4NXPlusSeries = "CL4NX Plus Series";
        public static string S84EXSeries = "S84-ex Series";
        public static string S86EXSeries = "S86-ex Series";
        public static string CL6NXSeries = "CL6NX Series";
        public static string CL6NXJSeries = "CL6NX-J Series";
        public static string PW208Series = "PW208 Series";
        public static string PW208mSeries = "PW208m Series";
        public static string PW208NXSeries = "PW208NX Series";
        public static string PW208mNXSeries = "PW208mNX Series";
        public static string PW4NXSeries = "PW4NX Series";
        public static string CL4NXJSeries = "CL4NX-J Series";
        public static string LP100R = "LP 100R";
        public static string FX3LXLnSeries = "FX3-LX_Ln Series";
        public static string WS4Series = "WS4 Series";
        public static string WS2Series = "WS2 Series";
        public static string SG112EXSeries = "SG112-ex Series";
        public static string CT4LXSeries = "CT4-LX Series";
        public static string HC4LXSeries = "HC4-LX Series";
        public static string CT4LXHCSeries = "CT4-LX-HC Series";
        public static string CL4NXJPlusSeries = "CL4NX-J Plus Series";
        public static string CL6NXJPlusSeries = "CL6NX-J Plus Series";
        public static string CL6NXPlusSeries = "CL6NX Plus Series";
        public static string S84NXSeries = "S84NX Series";
        public static string S86NXSeries = "S86NX Series";
        public static string WT4Series = "WT4-AXB Series";
        public static string CL4SXRSeries = "CL4-SXR Series";
        public static string CL6SXRSeries = "CL6-SXR Series";
        public static string NEXUSSeries = "EP18-CXP";
        #endregion


        /// <summary>
        /// Public, so callers can replace elements in place. It must stay below the name fields:
        /// moved above them, it would be filled with nulls because static initializers run in
        /// textual order.
        /// </summary>
        public static string[] AllZeusPrinters = new string[]
        {
            CL4SXRSeries,
            CL6SXRSeries,
        };

        /// <summary>
        /// Lists 52 of the names above; UNKNOWN, CL6PlusSeries, MB410I, CXSeries, XLSeries, the two
        /// OKIT entries, LE8Series, NEXUSSeries and both SXR series are left out, so the SXR names
        /// appear only in AllZeusPrinters. Element order follows this initializer, not field order,
        /// e.g. LCSERIES sits near the end.
        /// </summary>
        private static string[] _SupportedPrinters = new string[]
        {
            CG2Series,
            CG4Series,
            CLSERIES,
            CL6Series,
            GTSeries,
            GLSeries,
            CTSeries,
            MB200I,
            MB400I,
            LMSeries,
            LTSeries,
            S84Series,
            M84PROSeries,
            M84xxSESeries,
            M10ESeries,
            DR308e,
            TG3Series,
            D5Series,
            TH2Series,
            GY412,
            GZSeries,
            CZ4Series,
            HR2Series,
            CW4Series,
            M59Series,
            CL4NXSeries,
            CL4NXPlusSeries,
            S84EXSeries,
            S86EXSeries,
            CL6NXSeries,
            PW208Series,
            CL4NXJSeries,
            CL6NXJSeries,
            PW208mSeries,
            PW208NXSeries,
            PW208mNXSeries,
            PW4NXSeries,
            LP100R,
            LCSERIES,
            FX3LXLnSeries,
            WS2Series,
            WS4Series,
            SG112EXSeries,
            CT4LXSeries,
            HC4LXSeries,
            CT4LXHCSeries,
            CL4NXJPlusSeries,
            CL6NXJPlusSeries,
            CL6NXPlusSeries,
            S84NXSeries,
            S86NXSeries,
            WT4Series
        };



    }

}
