/*
 * Kinds of data processing task, numbered explicitly from 1 to 6.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum DataTaskType
    {
        INGEST = 1,
        IMAGEANALYSIS = 2,
        OCR = 3,
        VIDEOANALYSIS = 4,
        TEXTEXTRACTION = 5,
        ATTACHMENTSYNC = 6
    }
}
