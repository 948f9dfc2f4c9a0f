using System;

namespace BrivaNor.Knihovny
{
	public class ZException : Exception
	{
		public ZException(string fmt, params object[] args)
			: base(string.Format(fmt, args))
		{
		}
	}

	/// <summary>
	/// Přerušení akce uživatelem nebo hlídačem.
	/// </summary>
	public class BreakException : Exception
	{
		public BreakException(string fmt, params object[] args)
			: base(string.Format(fmt, args))
		{
		}
	}

	/// <summary>
	/// Carries a worker thread's error to the UI thread, keeping it as InnerException.
	/// </summary>
	public class WrapException : Exception
	{
		public WrapException(Exception inner)
			: base(inner.Message, inner)
		{
		}
	}
}
