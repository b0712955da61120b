// The stand-in printer's stored files and the graphics and preview jobs.
namespace PrinterStandIn
{
    public sealed partial class StandInPrinter
    {
        /// <summary>A command inside a job that answers more than an ACK, or null.</summary>
        private string HandleJobCommand(string command)
        {
            return null;
        }

        /// <summary>The DC2 file commands; null for a command this printer does not know.</summary>
        private string HandleFileCommand(string name, string rest)
        {
            return null;
        }
    }
}
