using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that compares two strings (operations such as less than, greater than, etc.)
    /// </summary>
    public class ParameterIdOrderComparer : IComparer<string>
    {
        /// <summary>
        /// Orders IDs as type letter, then major number, then minor number after "-". For example
        /// "A1-9" sorts before "A1-10", and "A2-1" sorts before "B1-1". Both strings must be
        /// non-empty.
        /// </summary>
        public int Compare(string x, string y)
        {

            char xParamType = x[0];
            char yParamType = y[0];

            var xStringPart = x.Substring(1);
            var yStringPart = y.Substring(1);

            int xMajorNumber;

            // Major number is the leading digits after the type character; with none it counts as
            // 0.
            bool xMajorParsed = Int32.TryParse(Regex.Match(xStringPart, @"^\d+").ToString(), out xMajorNumber);

            xMajorNumber = xMajorParsed ? xMajorNumber : 0;

            int yMajorNumber;

            bool yMajorParsed = Int32.TryParse(Regex.Match(yStringPart, @"^\d+").ToString(), out yMajorNumber);

            yMajorNumber = yMajorParsed ? yMajorNumber : 0;

            int xMinorNumber;

            // With no "-", IndexOf gives -1, so the whole string is parsed, which fails for a
            // letter prefix and yields 0.
            bool xMinorParsed = Int32.TryParse(x.Substring(x.IndexOf("-") + 1), out xMinorNumber);

            xMinorNumber = xMinorParsed ? xMinorNumber : 0;

            int yMinorNumber;

            bool yMinorParsed = Int32.TryParse(y.Substring(y.IndexOf("-") + 1), out yMinorNumber);

            yMinorNumber = yMinorParsed ? yMinorNumber : 0;


            // Type characters compare by char code, so case matters ('B' sorts before 'a').
            if (xParamType == yParamType)
            {
                if (xMajorNumber == yMajorNumber)
                {
                    if (xMinorNumber == yMinorNumber)
                        return 0;

                    if (xMinorNumber < yMinorNumber)
                        return -1;

                    return 1;   // X - Minor number is greater than Y - Minor number
                }
                else if (xMajorNumber < yMajorNumber)
                {
                    return -1;
                }

                return 1;   // X - Major number is greater than Y - Major number
            }
            else if (xParamType < yParamType)
            {
                return -1;
            }

            return 1;    // X - Type (A, B, C) is greater than Y - Type (A, B, C)
        }
    }
}
