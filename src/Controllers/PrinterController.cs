/*
 * Serves a REST API over printer records stored in the LiteDB collection
 * `LiteDBHelper.PrinterCollection`. Create builds each record's `details` array in a fixed order
 * for each interface: USB is [usb], COM is [com, comsettings], LPT is [lpt] and TCP/IP is [port,
 * ipaddress]. Update and the duplicate checks in Create later read entries by position, so they
 * depend on that order. GetById, Update, UpdatePrinterSerialNumber, UpdatePrinterFolder and Delete
 * load the whole collection and find a record by comparing the five ObjectId parts in memory. Get
 * fills in missing fields and writes them back, and RedirectPrinterToFolderKey moves printers out
 * of a given folder into folder "1".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using Microsoft.AspNetCore.Mvc;

namespace AIOTV2.Controllers
{
	[Route("api/[controller]")]
	[ApiController]
	public class PrinterController : Controller
	{

        public PrinterController() 
		{
		}

		/// <summary>
		/// Returns all printers, filling in defaults on each one and saving it back first, so a
		/// plain read also rewrites every stored record. If an exception occurs, the list is
		/// returned as far as it got, possibly empty.
		/// </summary>
		[HttpGet]
		public IEnumerable<Printer> Get()
		{
			List<Printer> lst = new List<Printer>();
			List<PrinterDirectory> printerDirs = new List<PrinterDirectory>();
             PrinterDirectoryController printerDirectoryController = new PrinterDirectoryController();
            try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: GetPrinter");

                lst = LiteDBHelper.PrinterCollection.Find(Printer => true).ToList();
				
				// The default folder is the key of the first directory from `GetPrinterDir`, or 0
				// when there is none, and 0 means no folder is assigned.
				printerDirs = printerDirectoryController.GetPrinterDir();
				int k = 0;
				if (printerDirs.Count > 0)
				{
					k = printerDirs.First().Key;
				}	
				//storing printer status as yes, if there is no status 
				if (lst.Count > 0)
				{
					foreach (var printer in lst)
					{
						if(printer.series == "FX3-LX")
						{
							printer.series = "FX3-LX_Ln";
						}
						// Only printers with an empty folder list get a folder, and only when a
						// directory exists; for example, k = 3 gives ["3"].
						if (printer.folderKey.Count == 0 && k > 0)
						{
							printer.folderKey = new List<string>() { k.ToString() };
						}

						if (printer.statusMonitor == null)
						{
							printer.statusMonitor = true;
						}

						if (printer.tcpEncryption == null)
						{
							printer.tcpEncryption = false;
						}

						if (printer.initialPrinterSerialNumber == null)
						{
							printer.initialPrinterSerialNumber = "";
						}
						// Strips the " Series" suffix, so "ABC Series" is stored as "ABC". The
						// rename above runs first, so "FX3-LX" becomes "FX3-LX_Ln".
						printer.series = printer.series.Replace(" Series", "");
						LiteDBHelper.PrinterCollection.Update(printer);
					}
				}
					LoggingUtil.EventLogging("Step", "Completed", "PrinterController: GetPrinter");
			}
			catch (Exception ex)
			{
				LoggingUtil.Log("Error", ex.ToString(), "GetPrinter");
			}
			return lst;
		}

		/// <summary>
		/// The route carries the parts of a LiteDB ObjectId, and a record matches only when all
		/// five parts are equal.
		/// </summary>
		[HttpGet("{pid}/{machine}/{timestamp}/{increment}/{creationTime}")]
		public Printer GetById(short pid, int machine, int timestamp, int increment, DateTime creationTime)
		{
			Printer printerRec = new Printer();
			try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: GetById");

				// The incoming time is converted to UTC before the exact equality check on
				// CreationTime; a local time would not match.
				DateTime dtUTC = creationTime.ToUniversalTime();
				List<Printer> allPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				// `List.Find` returns null when nothing matches, so the caller gets null rather
				// than the empty Printer created above. The empty Printer is returned only on an
				// exception.
				printerRec = allPrinters.Find(Printer => (Printer.Id.Pid.Equals(pid) && Printer.Id.Machine.Equals(machine) && Printer.Id.Timestamp.Equals(timestamp) && Printer.Id.Increment.Equals(increment) && Printer.Id.CreationTime.Equals(dtUTC)));

                LoggingUtil.EventLogging("Step", "Completed", "PrinterController: GetById");
                return printerRec;
			}
			catch (Exception ex)
			{
                LoggingUtil.Log("Error", ex.ToString(), "GetById");
                return printerRec;
			}
		}
		
		/// <summary>
		/// Builds a printer from the model, gives it a unique-looking name, skips the insert for a
		/// known TCP address or USB port, and returns 204 in both cases.
		/// </summary>
		[HttpPost("{prntercfg}")]
		public ActionResult<Printer> Create([FromBody] PrinterModel printerModel)
		{
			try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: CreatePrinter");

				Printer printer = new Printer();
				Details[] printerDetails = new Details[3];
				Details details = new Details();

				// The port fields are checked in order: USB, then COM, then LPT. If all are null
				// or empty, the printer is treated as TCP/IP.
				if (printerModel.usbport != "" && printerModel.usbport != null)
				{
					printerDetails = new Details[1];
					details = new Details();
					details.name = "usb";
					details.display = "USB";
					details.value = printerModel.usbport;
					printerDetails[0] = details;
					printer.deviceinterface = "USB";
					printer.series = printerModel.series;
				}
				else if (printerModel.comport != "" && printerModel.comport != null)
				{
					printerDetails = new Details[2];
					details = new Details();
					details.name = "com";
					details.display = "Com Port";
					details.value = printerModel.comport;
					printerDetails[0] = details;
					details = new Details();
					details.name = "comsettings";
					details.display = "Com Settings";
					details.value = printerModel.comsettings;
					printerDetails[1] = details;
					printer.deviceinterface = "COM";
					printer.series = printerModel.series;
				}
				else if (printerModel.lptport != "" && printerModel.lptport != null)
				{
					printerDetails = new Details[1];
					details = new Details();
					details.name = "lpt";
					details.display = "LPT";
					details.value = printerModel.lptport;
					printerDetails[0] = details;
					printer.deviceinterface = "LPT";
					printer.series = printerModel.series;
				}
				else
				{
					printerDetails = new Details[2];
					details = new Details();
					details.name = "port";
					details.display = "Port";
					// A null port number falls back to 9100. An empty string is kept as it is.
					if (printerModel.portno != null)
					{
						details.value = printerModel.portno;
					}
					else
					{
						details.value = "9100";
					}
					printerDetails[0] = details;
					details = new Details();
					details.name = "ipaddress";
					details.display = "IP Address";
					details.value = printerModel.ipaddress;
					printerDetails[1] = details;
					printer.deviceinterface = "TCPIP";
					printer.series = printerModel.series;

                    printer.tcpEncryption = printerModel.tcpEncryption;
				}

				//To avoid adding the printer already exist.
				List<Printer> allPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				
				
				 // Counts stored names that start with the requested name. With "Lab" and "Lab-1"
				 // stored, a request for "Lab" gives count 2 and the name "Lab-2". Because this is
				 // a prefix match, a stored "Label" also adds to the count.
				 int count = allPrinters.Where(Printer => Printer.printername.StartsWith(printerModel.printername)).ToList().Count();
				if (count == 0)
				{
					printer.printername = printerModel.printername;
				}
				else
				{
					printer.printername = printerModel.printername + "-" + count.ToString();
				}

				printer.details = printerDetails;
				printer.statusMonitor = true;
				printer.initialPrinterSerialNumber = printerModel.initialPrinterSerialNumber;

				// A null folder list puts the printer in folder "1".
				if (printerModel.folderKey != null && printerModel.folderKey != null)
				{
					printer.folderKey = printerModel.folderKey;
				}
				else
				{
					List<string> dir = new List<string>() { "1" };
					printer.folderKey = dir;
				}
				// The duplicate check switches on the client's deviceinterface, while the stored
				// interface was picked above from whichever port field was filled. If the value is
				// none of these four, nothing is inserted and the caller gets BadRequest.
				switch (printerModel.deviceinterface)
				{
					case "TCPIP":
						// TCP printers are those whose first detail is "port". A printer is a
						// duplicate when its second detail, the IP address, equals the requested
						// address. A duplicate is skipped without any error.
						List<Printer> tcpPrinters = allPrinters.Where(Printer => Printer.details[0].name.Equals("port")).ToList();
						if (tcpPrinters.Count > 0)
						{
							var tcpprint = tcpPrinters.Find(Printer => Printer.details[1].value.Equals(printerModel.ipaddress));
							if (tcpprint == null)
							{
								LiteDBHelper.PrinterCollection.Insert(printer);
							}
							break;
						}
						LiteDBHelper.PrinterCollection.Insert(printer);
						break;
					case "USB":
						// USB duplicates are found by the port value in the first detail.
						List<Printer> usbPrinters = allPrinters.Where(Printer => Printer.details[0].name.Equals("usb")).ToList();
						if (usbPrinters.Count > 0)
						{
							var usbPrint = usbPrinters.Find(Printer => Printer.details[0].value.Equals(printerModel.usbport));
							if (usbPrint == null)
							{
								LiteDBHelper.PrinterCollection.Insert(printer);
							}
							break;
						}
						LiteDBHelper.PrinterCollection.Insert(printer);
						break;
					// COM and LPT printers are inserted with no duplicate check.
					case "COM":
						LiteDBHelper.PrinterCollection.Insert(printer);
						break;
					case "LPT":
						LiteDBHelper.PrinterCollection.Insert(printer);
						break;
					default:
						return BadRequest();
				}

                LoggingUtil.EventLogging("Step", "Completed", "PrinterController: CreatePrinter");
			}
			catch (Exception ex)
			{
                LoggingUtil.Log("Error", ex.ToString(), "CreatePrinter");
				return StatusCode(500);
			}
			return NoContent();
		}

		/// <summary>
		/// Overwrites only the fields that are given as non-empty, writing into `details` by
		/// position, then saves the record. Returns 404 when the Id does not match and 500 on an
		/// exception.
		/// </summary>
		[HttpPut("{configIn}")]
		public IActionResult Update([FromBody] PrinterModel prntercfg)
		{
			try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: UpdatePrinter");

				List<Printer> allPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				var printer = allPrinters.Find(Printer => (Printer.Id.Pid.Equals(prntercfg.Id.Pid) && Printer.Id.Machine.Equals(prntercfg.Id.Machine) && Printer.Id.Timestamp.Equals(prntercfg.Id.Timestamp) && Printer.Id.Increment.Equals(prntercfg.Id.Increment) && Printer.Id.CreationTime.Equals(prntercfg.Id.CreationTime)));

				if (printer == null)
				{
					return NotFound();
				}
				if (prntercfg.printername != "" && prntercfg.printername != null)
				{
					printer.printername = prntercfg.printername;
				}
				if (prntercfg.ipaddress != "" && prntercfg.ipaddress != null && printer.details.Length > 1)
				{
					// details[1] holds the IP address for TCP and the com settings for COM, so the
					// com settings check further down overwrites it when both are given. A USB or
					// LPT printer has no details[1], and its address is left alone.
					printer.details[1].value = prntercfg.ipaddress;
				}
				// `details[0]` is the TCP port, or the USB, COM or LPT port name, depending on the
				// interface.
				if (prntercfg.portno != "" && prntercfg.portno != null)
				{
					printer.details[0].value = prntercfg.portno;
				}
				// This writes `details[1]` without a length check and, when given, replaces an IP
				// address set just above.
				if (prntercfg.comsettings != "" && prntercfg.comsettings != null)
				{
					printer.details[1].value = prntercfg.comsettings;
				}

                // Always copied from the request, whether or not the caller meant to change it.
                printer.tcpEncryption = prntercfg.tcpEncryption;

                LiteDBHelper.PrinterCollection.Update(printer);

                LoggingUtil.EventLogging("Step", "Completed", "PrinterController: UpdatePrinter");
            }
			catch (Exception ex)
			{
				LoggingUtil.Log("Error", ex.ToString(), "UpdatePrinter");
				return StatusCode(500);
			}
			return NoContent();
		}

		/// <summary>
		/// Changes the stored serial number only when the request carries a name equal to the
		/// stored name and a different serial. In every other case it returns 200 without saving.
		/// </summary>
		[HttpPost("UpdatePrinterSerialNumber")]
        public IActionResult UpdatePrinterSerialNumber(PrinterModel printerRec)
		{
			try
			{
				List<Printer> allPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				var printer = allPrinters.Find(Printer => (Printer.Id.Pid.Equals(printerRec.Id.Pid) && Printer.Id.Machine.Equals(printerRec.Id.Machine) && Printer.Id.Timestamp.Equals(printerRec.Id.Timestamp) && Printer.Id.Increment.Equals(printerRec.Id.Increment) && Printer.Id.CreationTime.Equals(printerRec.Id.CreationTime)));

				if (printer == null)
				{
					return NotFound();
				}
				if(printerRec.printername != "" && printerRec.printername != null )
                {
					if (printer.printername == printerRec.printername && (printer.initialPrinterSerialNumber != printerRec.initialPrinterSerialNumber))
					{
						printer.initialPrinterSerialNumber = printerRec.initialPrinterSerialNumber;
						LiteDBHelper.PrinterCollection.Update(printer);
					}
				}
			}
			catch (Exception ex)
			{
				LoggingUtil.Log("Error", ex.ToString(), "UpdatePrinterSerialNumber");
				// On an exception the exception message is returned as a problem response.
				return Problem(ex.Message);
			}
			return Ok();
		}

		/// <summary>
		/// Reports its result as a bool. It returns false when no record matches, when LiteDB's
		/// Update reports no change, or on an exception.
		/// </summary>
		[HttpPost("UpdatePrinterFolder")]
		public bool UpdatePrinterFolder([FromBody]CommonSendCommand data)
		{
			try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: UpdatePrinterFolder");

                List<Printer> allPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				var printer = allPrinters.Find(Printer => (Printer.Id.Pid.Equals(data.ObjectID.Pid) && Printer.Id.Machine.Equals(data.ObjectID.Machine) && Printer.Id.Timestamp.Equals(data.ObjectID.Timestamp) && Printer.Id.Increment.Equals(data.ObjectID.Increment) && Printer.Id.CreationTime.Equals(data.ObjectID.CreationTime)));

				if (printer == null)
				{
					return false;
				}

				// A null ParamList keeps the current folders, but the record is still saved.
				if (data.ParamList != null)
				{
					printer.folderKey = data.ParamList;
				}
				if (LiteDBHelper.PrinterCollection.Update(printer))
                {
                    LoggingUtil.EventLogging("Step", "Completed", "PrinterController: UpdatePrinterFolder");
                    return true;
                }
			}
			catch (Exception ex)
			{
				LoggingUtil.Log("Error", ex.ToString(), "UpdatePrinterFolder");
			}
			return false;
		}

		/// <summary>
		/// Returns 204 after a delete and also after a caught exception. Only a missing record
		/// gives 404.
		/// </summary>
		[HttpDelete("{id}")]
		public IActionResult Delete([FromBody] ObjectIdModel id)
		{
			try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: DeletePrinter");

				List<Printer> allPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				var printer = allPrinters.Find(Printer => (Printer.Id.Pid.Equals(id.Pid) && Printer.Id.Machine.Equals(id.Machine) && Printer.Id.Timestamp.Equals(id.Timestamp) && Printer.Id.Increment.Equals(id.Increment) && Printer.Id.CreationTime.Equals(id.CreationTime)));

				if (printer == null)
				{
					return NotFound();
				}

				// Deletes by the Id of the matched record, so only records with that exact
				// ObjectId are removed.
				LiteDBHelper.PrinterCollection.DeleteMany(Printer => Printer.Id.Equals(printer.Id));

                LoggingUtil.EventLogging("Step", "Completed", "PrinterController: DeletePrinter");
            }
			catch (Exception ex)
			{
				LoggingUtil.Log("Error", ex.ToString(), "DeletePrinter");
			}

			return NoContent();
		}

		/// <summary>
		/// For every printer whose folder list contains `dirKey`, the whole list is replaced by
		/// ["1"]. For example, ["2","5"] with dirKey 5 becomes ["1"], and folder 2 is dropped too.
		/// It has no HTTP attribute, and its log entries use the name DeletePrinterWithDir.
		/// </summary>
		public IActionResult RedirectPrinterToFolderKey(int dirKey)
		{
			try
			{
                LoggingUtil.EventLogging("Step", "Started", "PrinterController: DeletePrinterWithDir");

				List<Printer> lstPrinters = LiteDBHelper.PrinterCollection.FindAll().ToList();
				foreach (var printer in lstPrinters)
				{
					// Printers with a null folder list are skipped.
					if (printer.folderKey != null)
					{
						if (printer.folderKey.Any(x => x.Equals(dirKey.ToString())))
						{
							int DefaultDir = 1;
							printer.folderKey = new List<string>() { DefaultDir.ToString() };
							LiteDBHelper.PrinterCollection.Update(printer);
						}
					}
				}

                LoggingUtil.EventLogging("Step", "Completed", "PrinterController: DeletePrinterWithDir");
            }
			catch (Exception ex)
			{
				LoggingUtil.Log("Error", ex.ToString(), "DeletePrinterWithDir");
			}
			
			return NoContent();
		}
	}
}
