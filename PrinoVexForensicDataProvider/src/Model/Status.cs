/*
 * Job states as single bits from 2 to 128; for example, Completed is 16.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum Status
    {
        Pending = 2,
        Inprogress = 4,
        Paused = 8,
        Completed = 16,
        Sync = 32,
        Failed = 64,
        Exclude = 128
    }
}
