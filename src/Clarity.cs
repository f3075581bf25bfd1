/*
 * Carries a method number and a strength factor as one pair; both fields stay public and writable
 * after construction.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class Clarity
    {
        public int Method = 0;
        public float Factor = 0;

        public Clarity(int method, float factor)
        {
            Method = method;
            Factor = factor;
        }
    }
}
