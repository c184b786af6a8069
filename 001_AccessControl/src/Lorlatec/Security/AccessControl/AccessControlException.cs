/*
 * Error that the access-control classes throw, carrying a message and optionally the exception
 * that caused it.
 */
using System;

namespace Lorlatec.Security.AccessControl
{
	public class AccessControlException : Exception
	{
		public AccessControlException(string Message) : base(Message)
		{
		}
		public AccessControlException(string Message, Exception InnerException) : base(Message, InnerException)
		{
		}
	}
}
