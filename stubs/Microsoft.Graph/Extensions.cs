// Stand-in for the Microsoft Graph v4 model: the code imports Microsoft.Graph.Extensions
// (021 ContactProvider.cs) and uses nothing from it; this class only makes the namespace exist.
namespace Microsoft.Graph.Extensions
{
    public static class GraphExtensions
    {
    }
}
