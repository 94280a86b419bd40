/*
 * Declares a CSV writer contract: rows go into a MemoryStream that GetStreamAndClose returns.
 */
using System.IO;

namespace PrinoVex.Web.ExecutionService.Services
{
    public interface ICSVService
    {

        MemoryStream MemoryStream { get; }

        void WriteCSVRow(string Row);

        MemoryStream GetStreamAndClose();

        string StringToCSVCell(string inputString);
    }

}
