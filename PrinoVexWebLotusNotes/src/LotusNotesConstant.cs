/*
 * Supplies the folder, computed once per process, that holds the Notes service executable and its
 * config file.
 */
namespace PrinoVex.Web.LotusNotes
{
    using System.IO;
    using System.Reflection;

	public class LotusNotesConstant
	{
        public static string NSFServiceFolderPath;

        public LotusNotesConstant()
        {
            
        }

        static LotusNotesConstant()
        {
            // The trailing slash lets callers append file names directly, as NSFServiceWrapper
            // does.
            NSFServiceFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/nsfsvc/";
        }
    }
}
