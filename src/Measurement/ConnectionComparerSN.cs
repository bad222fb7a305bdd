/*
 * Orders connections by device name and then by channel Number. Names that both parse as Int64
 * compare numerically, so "9" sorts before "10". Otherwise differing names use string CompareTo.
 */
using System;
using System.Collections.Generic;

namespace Garviza.Measurement
{
    public class ConnectionComparerSN<T> : IComparer<T> where T : IConnection
    {

        public int Compare(T x, T y)
        {
            Int64 xi = 0, yi = 0;
            if (Int64.TryParse(x.MeasureDevice.Name, out xi) && Int64.TryParse(y.MeasureDevice.Name, out yi))
            {
                if (xi > yi)
                    return 1;
                if (yi > xi)
                    return -1;
                else
                {
                    // With equal numeric names the channel numbers decide, and a negative result
                    // puts x first.
                    return x.Number - y.Number;
                }
            }
            else if (x.MeasureDevice.Name == y.MeasureDevice.Name)
            {
                return x.Number - y.Number;
            }
            else
            {
                return x.MeasureDevice.Name.CompareTo(y.MeasureDevice.Name);
            }
        }
    }
}
