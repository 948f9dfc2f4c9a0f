/*
 * Exception whose message is built with string.Format from a format string and arguments.
 */
using System;


namespace BrivaNor.Knihovny.HW.Advantech
{
    public class AdsException : Exception
    {
        public AdsException(string fmt, params object[] args)
            : base(string.Format(fmt, args))
        {

        }
    }
}
