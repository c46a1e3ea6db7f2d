using System.Collections.Generic;
using System.Linq;
using System.Printing;

namespace EvraVex
{
    /// <summary>
    /// Supplies the printers offered by SelectPrinterWindow: the local and connected print queues
    /// of this machine, with their state at the time of the call.
    /// </summary>
    public class SelectPrinter
    {
        public IEnumerable<PrinterInfo> AvailablePrinters
        {
            get
            {
                using (var server = new LocalPrintServer())
                {
                    var queues = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
                    return queues.Select(queue =>
                    {
                        using (queue)
                        {
                            return new PrinterInfo
                            {
                                Name = queue.FullName,
                                UncPath = queue.HostingPrintServer.Name + "\\" + queue.Name,
                                Available = !queue.IsNotAvailable,
                                OnLine = !queue.IsOffline,
                                InError = queue.IsInError
                            };
                        }
                    }).ToList();
                }
            }
        }
    }
}
