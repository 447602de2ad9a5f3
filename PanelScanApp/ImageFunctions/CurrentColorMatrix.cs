/*
 * Holds one shared 5×5 identity color matrix, which leaves every color channel and alpha
 * unchanged.
 */
using System;
using System.Drawing.Imaging;

namespace ImageFunctions
{
    class CurrentColorMatrix
    {
        public static float[][] Array = new float[][]{
			new float[]{1, 0, 0, 0, 0},
			new float[]{0, 1, 0, 0, 0},
			new float[]{0, 0, 1, 0, 0},
			new float[]{0, 0, 0, 1, 0},
			new float[]{0, 0, 0, 0, 1},
		};
    }
}
