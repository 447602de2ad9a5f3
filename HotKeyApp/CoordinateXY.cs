/*
 * Holds a mutable pair of integer X and Y values, both starting at zero.
 */
namespace HotKeyApp
{
    class CoordinateXY
    {
        public int nX = 0;
        public int nY = 0;     
    }
}
