/*
 * Immutable pair of a case ID and database address, passed to CaseDataProvider, which derives its
 * name and file path from the address.
 */
namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class CaseDataProviderContext
    {
        public long CaseID { get; }
        public string DataBaseAddress { get; }
        public CaseDataProviderContext(long CaseID, string DataBaseAddress)
        {
            this.CaseID = CaseID;
            this.DataBaseAddress = DataBaseAddress;
        }
    }
}
