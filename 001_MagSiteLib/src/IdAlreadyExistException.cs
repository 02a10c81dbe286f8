/*
 * Thrown when an item is added under an ID that is already in use.
 */
using System;

namespace MagSiteLib
{
	public class IdAlreadyExistException : ApplicationException
	{
		public IdAlreadyExistException( string message ) : base( message )
		{
		}
	}
}
