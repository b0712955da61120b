/*
 * Sends raw command bytes to a printer through the printer API library and returns the reply
 * decoded as UTF-8 when one is expected, otherwise an empty string. Overloads accept a library
 * Printer, a PrinterModel or a DataMethod and funnel down to SendCommand, after turning strings
 * into bytes (with the library's "ansi" option or by Base64-decoding) and models into a Printer,
 * with the timeout set just before the send. The progress variants attach the caller's callback to
 * a BasicPrinter for the length of one send.
 */
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using SATOPrinterAPI;
using System.Text;
using Printer = SATOPrinterAPI.Printer;

namespace AIOTV2.Classes.Helper
{
    public class SendCommandHelper
    {
        /// <summary>
        /// hasReply chooses Query, whose returned bytes are decoded as UTF-8, over Send, which
        /// returns nothing, so a no-reply call always yields "". shouldEncrypt is passed through
        /// unchanged.
        /// </summary>
        public static string SendCommand(Printer printer, byte[] command, bool hasReply, bool shouldEncrypt)
        {
            string printerResponse = "";
            const int ENCODING = 1000;

            if (hasReply)
            {
                printerResponse = Encoding.UTF8.GetString(printer.Query(command, ENCODING, shouldEncrypt));
            }
            else
            {
                printer.Send(command, ENCODING, shouldEncrypt);
            }
            return printerResponse;
        }

        public static string SendCommandPrinterProgressAPI(BasicPrinter basicPrinter, byte[] command, bool hasReply, bool shouldEncrypt, Action<long, long> progressCallback, int timeout = 2500)
        {
            // The handler is removed in finally, so repeated calls on the same BasicPrinter don't
            // stack callbacks, even when the send throws.
            basicPrinter.OnProgressChanged += progressCallback;
            basicPrinter.SetTimeout(timeout);
            try
            {
                return SendCommandProgress(basicPrinter, command, hasReply, shouldEncrypt);
            }
            finally
            {
                basicPrinter.OnProgressChanged -= progressCallback;
            }
        }

        /// <summary>
        /// Unlike the other progress overload, this one leaves the BasicPrinter's timeout
        /// unchanged.
        /// </summary>
        public static string SendCommandPrinterProgressAPI(BasicPrinter basicPrinter, byte[] command, bool hasReply, bool shouldEncrypt, Action<int> progressCallback)
        {
            basicPrinter.OnProgressPercentageChanged += progressCallback;
            try
            {
                return SendCommandProgress(basicPrinter, command, hasReply, shouldEncrypt);
            }
            finally
            {
                basicPrinter.OnProgressPercentageChanged -= progressCallback;
            }
        }

        /// <summary>
        /// Same choice as SendCommand, using the progress-reporting QueryProgress and SendProgress
        /// calls so that the attached handlers fire.
        /// </summary>
        private static string SendCommandProgress(BasicPrinter basicPrinter, byte[] command, bool hasReply, bool shouldEncrypt)
        {
            string printerResponse = "";
            const int ENCODING = 1000;
            if (hasReply)
            {
                printerResponse = Encoding.UTF8.GetString(basicPrinter.QueryProgress(command, ENCODING, shouldEncrypt));
            }
            else
            {
                basicPrinter.SendProgress(command, ENCODING, shouldEncrypt);
            }
            return printerResponse;
        }

        public static string SendCommandPrinterAPI(Printer printer, byte[] command, bool hasReply, bool shouldEncrypt, int timeout = 2500)
        {
            // The timeout is set on the printer object before the send; the 2500 default applies
            // whenever the caller passes none.
            printer.SetTimeout(timeout);
            return SendCommand(printer, command, hasReply, shouldEncrypt);
        }

        public static string SendCommandPrinterAPI(Printer printer, string command, bool hasReply, bool shouldEncrypt, int timeout = 2500)
        {
            byte[] commandByte = SATOPrinterAPI.Utils.StringToByteArray(command, "ansi");
            return SendCommandPrinterAPI(printer, commandByte, hasReply, shouldEncrypt, timeout);
        }

        /// <summary>
        /// Builds a new library Printer from the model on every call; the model's tcpEncryption
        /// decides encryption.
        /// </summary>
        public static string SendCommandPrinterAPI(PrinterModel printerModel, byte[] command, bool hasReply, int timeout = 2500)
        {
            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);
            return SendCommandPrinterAPI(printer, command, hasReply, printerModel.tcpEncryption, timeout);
        }

        public static string SendCommandPrinterAPI_base64(PrinterModel printerModel, string command, bool hasReply, int timeout = 2500)
        {
            // Invalid Base64 throws FormatException here, before anything reaches the printer.
            byte[] commandByte = System.Convert.FromBase64String(command);
            return SendCommandPrinterAPI(printerModel, commandByte, hasReply, timeout);
        }

        public static string SendCommandPrinterAPI(PrinterModel printerModel, string command, bool hasReply, int timeout = 2500)
        {
            byte[] commandByte = SATOPrinterAPI.Utils.StringToByteArray(command, "ansi");
            return SendCommandPrinterAPI(printerModel, commandByte, hasReply, timeout);
        }

        public static string SendCommandPrinterAPI_base64(DataMethod dataMethod, string command, bool hasReply, bool shouldEncrypt, int timeout = 2500)
        {
            PrinterModel printerModel = ConvertDataMethodToPrinterModel(dataMethod, shouldEncrypt);
            return SendCommandPrinterAPI_base64(printerModel, command, hasReply, timeout);
        }

        public static string SendCommandPrinterAPI(DataMethod dataMethod, string command, bool hasReply, bool shouldEncrypt, int timeout = 2500)
        {
            PrinterModel printerModel = ConvertDataMethodToPrinterModel(dataMethod, shouldEncrypt);
            return SendCommandPrinterAPI(printerModel, command, hasReply, timeout);
        }

        /// <summary>
        /// Only connection fields are copied; encryption comes from the argument, since nothing in
        /// dataMethod sets it.
        /// </summary>
        public static PrinterModel ConvertDataMethodToPrinterModel(DataMethod dataMethod, bool shouldEncrypt)
        {
            PrinterModel printerModel = new PrinterModel
            {
                ipaddress = dataMethod.TCPIPaddress,
                lptport = dataMethod.LPTPort,
                usbport = dataMethod.USBPortID,
                portno = dataMethod.TCPIPPort,
                comport = dataMethod.COMPort,
                comsettings = dataMethod.COMSetting,
                deviceinterface = dataMethod.Interface,
                tcpEncryption = shouldEncrypt
            };

            return printerModel;
        }
    }
}
