using System;

namespace BrivaNor.Knihovny.HW.Resistomat
{
    /// <summary>
    /// The meter refused a command or answered with an unexpected byte.
    /// </summary>
    public class BadAnswerException : Exception
    {
        public BadAnswerException(string fmt, params object[] args)
            : base(string.Format(fmt, args))
        {
        }
    }
}
