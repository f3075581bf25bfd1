using System;
using System.Linq;

namespace GARTARO.ImageSdk
{
    /// <summary>
    /// A class holds information of histogram.
    /// </summary>
    public class Histogram
    {
        /// <summary>
        /// Return the size of all the data in bytes.
        /// </summary>
        /// <returns></returns>
        public int GetDataSizeBytes()
        {
            // Counts four bytes per entry over every channel, for example 3 channels of 256 bins
            // give 3072 bytes.
            if (this.Data != null) return sizeof(int) * this.Data.Length;
            else return 0;
        }

        /// <summary>
        /// Bin size of the histogram, the length of each color channel.
        /// </summary>
        public int BinSize = 0;
        /// <summary>
        /// Number of color channel, depends on which type the class is initialized.
        /// </summary>
        public int NumChannel = 0;
        /// <summary>
        /// Type of the histogram, which defines number of color channel and number of Data bin.
        /// </summary>
        public HistogramType Type = HistogramType.None;
        /// <summary>
        /// True if Data are cumulative histogram data.
        /// </summary>
        public bool IsCumulative = false;
        /// <summary>
        /// Flatten int array, the number of entry equals to (NumberOfColorChannel * BinSize).
        /// </summary>
        public int[] Data = null;

        /// <summary>
        /// Create a new Histogram class with proper information.
        /// </summary>
        /// <param name="binSize">Bin size of the histogram, the length of each color channel.</param>
        /// <param name="type">Type of the histogram.</param>
        /// <param name="numChannel">Number of color channel.</param>
        public Histogram(int binSize, HistogramType type, int numChannel)
        {
            this.BinSize = binSize;
            this.NumChannel = numChannel;
            this.Type = type;
            // A None histogram gets no Data array, so GetDataChannel on it throws even when idx is
            // in range.
            if (this.Type != HistogramType.None)
                this.Data = new int[numChannel * binSize];
        }
        /// <summary>
        /// Create an empty Histogram class.
        /// </summary>
        public Histogram()
        {
            this.Type = HistogramType.None;
        }

        // helper function to extract one of the channel of the histogram 
        /// <summary>
        /// Get a copy of one of the color channel data in the Histogram class.
        /// </summary>
        /// <param name="idx">Index of the color channel</param>
        /// <returns></returns>
        public int[] GetDataChannel(int idx)
        {
            // Channels are stored one after another, so channel idx starts at idx * BinSize. A
            // negative idx passes this check, and Skip treats a negative count as zero, so it
            // returns channel 0.
            if (idx < this.NumChannel)
                return this.Data.Skip(idx * this.BinSize).Take(this.BinSize).ToArray();
            else
                return null;
        }
    }
}
