/*
 * Chart and tile kinds for a gadget, numbered 1 to 6.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum GadgetType
    {
        Tile = 1,
        Pie = 2,
        Histogram = 3,
        Bar = 4,
        Doughnut = 5,
        WordCloud = 6
    }
}
