using HPGraphicsAnalytics.AMD;
using HPGraphicsAnalytics.Intel;
using HPGraphicsAnalytics.Nvidia;

namespace HPGraphicsAnalytics.Utils
{
    /// <summary>
    /// Class to store specific vendors State
    /// </summary>
    public class State
    {
        /// <summary>
        /// Stores Nvidia State
        /// </summary>
        public Nvidia.Nvidia nvidia;

        /// <summary>
        /// Stores AMD State
        /// </summary>
        public AMD.AMD amd;

        /// <summary>
        /// Stores Intel State
        /// </summary>
        public Intel.Intel intel;
    }
}
