/*
 * Holds one performance counter with its selection flag, curve name and latest reading; each
 * assignment to LastValue also widens MinValue and MaxValue, which change only through that
 * setter.
 */
namespace BraviNo.CS.CyvaTor.Display.Lib
{
    using System.Diagnostics;

    class PerfCounterState
    {
        public bool IsSelected;
        public PerformanceCounter Counter;
        double _lastVal;
        public double LastValue
        {
            get
            {
                return _lastVal;
            }
            set
            {
                _lastVal = value;
                MinValue = value < MinValue ? value : MinValue;
                MaxValue = value > MaxValue ? value : MaxValue;
            }
        }
        public double MaxValue { get; private set; }
        public double MinValue { get; private set; }
        public string CurveName { get; set; }
    }
}
