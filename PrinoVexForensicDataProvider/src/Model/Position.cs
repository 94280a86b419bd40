/*
 * Nine cells of a three by three grid, numbered row by row from 1 at top left to 9 at bottom
 * right.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum Position
    {
        TOP_LEFT = 1,
        TOP_MIDDLE = 2,
        TOP_RIGHT = 3,
        MIDDLE_LEFT = 4,
        CENTER = 5,
        MIDDLE_RIGHT = 6,
        BOTTOM_LEFT = 7,
        BOTTOM_MIDDLE = 8,
        BOTTOM_RIGHT = 9
    }
}
