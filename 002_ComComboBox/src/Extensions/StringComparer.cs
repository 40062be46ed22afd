using System.Collections.Generic;

namespace Extensions.Collections
{
    /// <summary>
    /// Compares port names in natural order: runs of digits compare by their number, the rest as
    /// text, so COM2 comes before COM10.
    /// </summary>
    public class StringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int xs = i;
                    int ys = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are skipped, then the longer run is the larger number and runs
                    // of one length compare digit by digit.
                    string xn = x.Substring(xs, i - xs).TrimStart('0');
                    string yn = y.Substring(ys, j - ys).TrimStart('0');
                    int ret = xn.Length != yn.Length ? xn.Length - yn.Length : string.CompareOrdinal(xn, yn);
                    if (ret != 0)
                    {
                        return ret;
                    }
                }
                else
                {
                    if (x[i] != y[j])
                    {
                        return x[i] - y[j];
                    }
                    i++;
                    j++;
                }
            }
            return (x.Length - i) - (y.Length - j);
        }
    }
}
