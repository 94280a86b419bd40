// Stand-in for the ExifLib library (not served). The message helper only imports its namespace
// and calls nothing from it, so this holds a placeholder type only.
namespace ExifLib
{
    public static class ExifLibNamespace
    {
    }
}
