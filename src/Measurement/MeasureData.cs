/*
 * Holds one timestamped reading, where NaN stands for a failed reading or a gap, and orders
 * readings by time for sorting.
 */
using System;

namespace Garviza.Measurement {

    public class MeasureData {
        
        private DateTime time;
        private double value;

        public MeasureData(DateTime time, double value) {
            this.time = time;
            this.value = value;
        }
        public double Value { get { return value; } }
        public DateTime Time { get { return time; } set { time = value; } }

         
        
    }

    /// <summary>
    /// Orders readings by Time, earliest first.
    /// </summary>
    public class MeasureDataComparer<T> : System.Collections.Generic.IComparer<T> where T : MeasureData{
        public int Compare(T value1, T value2){
            return value1.Time.CompareTo(value2.Time);
        }
        
    }
}
