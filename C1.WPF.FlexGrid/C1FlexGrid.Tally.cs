/*
 * Computes one aggregate over a cell range in a single pass, keeping a running sum, sum of
 * squares, minimum, maximum and count in decimal, then returns the statistic that was asked for.
 * Cells outside the grid or rejected by IncludeInAggregate are skipped. Empty strings and dates
 * count as absent, bools become 1 or 0, and other values are converted using the grid's culture.
 */
using System;
using System.Globalization;
using System.Windows;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// Static class that calculates aggregate values over cell ranges.
    /// </summary>
    internal static class Tally
    {
        /// <summary>
        /// When no cell gives a number, count stays 0, so every result is 0, including minimum and
        /// maximum.
        /// </summary>
        internal static decimal GetValue(C1FlexGrid grid, Aggregate agg, CellRange rng)
        {
            decimal zero = 0;
            decimal min = zero, max = zero, sum = zero, sumSquared = zero;
            decimal cnt = zero;

            foreach (CellRange r in rng.Cells)
            {
                if (grid.IsRangeValid(r) && 
                    grid.IncludeInAggregate(grid.Rows[r.Row], grid.Columns[r.Column]))
                {
                    object val = grid[r.Row, r.Column];

                    // normalize empty strings to null
                    if (object.Equals(val, string.Empty))
                        val = null;

                    // convert bool to 1,0
                    if (val is bool)
                        val = ((bool)val ? 1 : 0);

                    // ignore dates
                    if (val is DateTime)
                        val = null;

                    // process non-null values
                    if (val != null)
                    {
                        // cast to decimal
                        decimal value = 0;
                        bool succeed = false;
                        CultureInfo culture = grid.GetCultureInfo();
                        // Numeric types try Convert.ChangeType first; if that throws, for example
                        // because a double is too large for decimal, the text parse below gets a
                        // second try.
                        if (C1FlexGrid.IsNumeric(val.GetType()))
                        {
                            try
                            {
                                value = (decimal)Convert.ChangeType(val, typeof(decimal), culture);
                                succeed = true;
                            }
                            catch {
                                //ignored
                            }
                        }
                        if (!succeed)
                        {
                            // NumberStyles.Any accepts group separators, currency symbols and
                            // signs, so under a culture with a comma group separator the text
                            // "1,234" counts as 1234.
                            if (decimal.TryParse(val.ToString(), NumberStyles.Any, culture, out value))
                                succeed = true;
                        }
                        // Values that fail both conversions are skipped: they add nothing to
                        // sum, min, max or the count.
                        if (succeed)
                        {
                            // handle first value
                            if (cnt == 0)
                                max = min = value;

                            // update values
                            sum += value;
                            // Keeping the sum of squares lets the variance cases below be computed
                            // without a second pass over the cells.
                            sumSquared += value * value;

                            // update min/max
                            if (value < min) min = value;
                            if (value > max) max = value;

                            // update count
                            cnt++;
                        }
                    }
                }
            }

            // calculate average
            decimal avg = (cnt == 0) ? 0 : sum / cnt;

            // get the requested aggregate
            switch (agg)
            {
                case Aggregate.Average:
                    return avg;
                case Aggregate.Count:
                    return cnt;
                case Aggregate.Maximum:
                    return max;
                case Aggregate.Minimum:
                    return min;
                case Aggregate.Range:
                    return max - min;
                case Aggregate.Sum:
                    return sum;
                case Aggregate.VarPop:
                    // Population variance is the mean of squares minus the squared mean: for 1, 2
                    // and 3 this is 14/3 - 4, about 0.667.
                    return cnt <= 1 ? 0 : sumSquared / cnt - avg * avg;
                case Aggregate.StdPop:
                    // The square root is taken in double, so the result carries double precision
                    // rather than full decimal precision.
                    return cnt <= 1 ? 0 : (decimal)Math.Sqrt((double)(sumSquared / cnt - avg * avg));
                case Aggregate.Var:
                    // Sample variance scales the population variance by cnt/(cnt-1): for 1, 2 and
                    // 3 this is 0.667 * 3 / 2 = 1.
                    return cnt <= 1 ? 0 : (sumSquared / cnt - avg * avg) * cnt / (cnt - 1);
                case Aggregate.Std:
                    return cnt <= 1 ? 0 : (decimal)Math.Sqrt((double)((sumSquared / cnt - avg * avg) * cnt / (cnt - 1)));
                default:
                    // Aggregate values without a case here return 0.
                    return 0;
            }
        }
    }
}
