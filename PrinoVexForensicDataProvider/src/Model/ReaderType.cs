/*
 * Reader families, each with EnumString text; for example, GeneralReaders carries "Container
 * Email" and CloudReaders carries "Web".
 */
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum ReaderType
    {
        [EnumString("Container Email")]
        GeneralReaders,
        [EnumString("Web")]
        CloudReaders,
        [EnumString("Image")]
        ImageReader,
        [EnumString("Messenger")]
        ApplicationReaders,
    }
}
