/*
 * Orders history entries by outcome and error code in a chosen direction. An entry with Status "0"
 * counts as a success, and an entry with another status and a non-empty ErrorCode counts as a
 * failure. A success and a failure are ordered by the direction, and two failures by their
 * hexadecimal error codes. Every other pair compares as equal, as does any pair when no direction
 * is set or either item is not SoftwareData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    class CompareSoftwareError : IComparer
    {
        private ListSortDirection? _sortDirection = null;

        public CompareSoftwareError(ListSortDirection? sortDirection)
        {
            _sortDirection = sortDirection;
        }

        public int Compare(object x, object y)
        {
            SoftwareData sd_x = x as SoftwareData;
            SoftwareData sd_y = y as SoftwareData;

            if (sd_x != null && sd_y != null)
            {
                if (_sortDirection.HasValue)
                {
                    int success_result, fail_result;
                    // Ascending puts failures before successes: with x a success and y a failure,
                    // 1 is returned, so x sorts after y. Descending flips both results.
                    if (_sortDirection.Value == ListSortDirection.Ascending)
                    {
                        success_result = 1;
                        fail_result = -1;
                    }
                    else
                    {
                        success_result = -1;
                        fail_result = 1;
                    }

                    if (sd_x.Status == "0" && sd_y.Status != "0" && !string.IsNullOrEmpty(sd_y.ErrorCode))
                    {
                        //compare fail vs. success
                        return success_result;
                    }
                    else if (sd_y.Status == "0" && sd_x.Status != "0" && !string.IsNullOrEmpty(sd_x.ErrorCode))
                    {
                        //compare success vs. fail
                        return fail_result;
                    }
                    else if ((sd_x.Status != "0" && !string.IsNullOrEmpty(sd_x.ErrorCode)) &&
                             (sd_y.Status != "0" && !string.IsNullOrEmpty(sd_y.ErrorCode)))
                    {
                        //compare fail vs. fail
                        try
                        {
                            int error_x, error_y;
                            // Codes parse as hexadecimal without a prefix, so "A" gives 10 and
                            // "1F" gives 31, and "A" sorts first. Two failures are ordered this
                            // way in either direction, and if either code fails to parse, the
                            // method falls through to 0.
                            if (Int32.TryParse(sd_x.ErrorCode, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out error_x) &&
                                Int32.TryParse(sd_y.ErrorCode, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out error_y))
                            {
                                return error_x.CompareTo(error_y);
                            }
                        }
                        catch (FormatException)
                        {
                        }
                    }
                    else if (sd_x.Status == "0" && sd_y.Status == "0")
                    {
                        //compare success vs. success
                        return 0;
                    }
                }
            }
            // Also reached for pairs such as a failure with an empty ErrorCode against a success,
            // so such pairs compare as equal.
            return 0;
        }

    }
}
