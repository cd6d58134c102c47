using System;

namespace BraviNo.CS.CyvaTor.Display {
    /// <summary>
    /// Formats a large number into a small display number.
    /// For example, 1000000 becomes 1M, 10000 becomes 10K, etc.
    /// </summary>
    public class NumDisplay {

        /// <summary>
        /// Gets the OriginalNumber
        /// </summary>
        public uint Num { get; private set; }

        /// <summary>
        /// Gets the processed display
        /// </summary>
        public string Display { get; private set; }

        /// <summary>
        /// Constructor, takes the original number value 
        /// </summary>
        /// <param name="num"></param>
        public NumDisplay(uint num) {
            this.Num = num;
            this.Display = this.GetDisplay(num);
        }

        /// <summary>
        /// Takes a number and shortens it's display
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        private string GetDisplay(uint num) {
            // Values up to 9999 are shown as they are, so 1000 to 9999 are not shortened.
            if (num <= 9999) {
                return num.ToString();
            }
            else if ((num >= 10000) && (num <= 999999)) {
				// Keeps up to three decimals in the current culture's format, e.g. 12345 becomes
				// "12.345K" and 999999 becomes "999.999K".
				return string.Format("{0}K", Math.Round((double)num / 1000.0d, 3));
            }
            else if ((num >= 1000000) && (num <= 999999999)) {
				// Rounding can reach the next unit: 999999999 becomes "1000M".
				return string.Format("{0}M", Math.Round((double)num / 1000000.0d, 3));
            }
            // uint tops out at 4294967295, shown as "4.295B", so no larger unit is needed.
            return string.Format("{0}B", Math.Round((double)num / 1000000000.0d, 3));
        }

    }
}
