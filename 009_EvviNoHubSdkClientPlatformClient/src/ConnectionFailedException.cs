/*
 * An exception that carries only a message, for a failed connection.
 */
using System;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public class ConnectionFailedException : Exception
	{
		public ConnectionFailedException(string message) : base(message)
		{
		}
	}
}
