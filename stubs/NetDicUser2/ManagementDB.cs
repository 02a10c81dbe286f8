/*
 * Stand-in for the outside sign-in user database NetDicUser2, written from the one caller,
 * Logon.aspx. Instead of a database server it reads a small user list from the text file named
 * by the "data source" setting (a path relative to the web site's folder, or absolute): one user a
 * line, the ID and the password separated by white space; empty lines and lines starting with #
 * are skipped. A login is valid only when the ID and the password both match a line exactly.
 */
using System;
using System.IO;
using System.Web;

namespace NetDicUser2
{
	public class ManagementDB
	{
		private readonly string userListFileName;

		public ManagementDB(string workstationID, int packetSize, string userID, string dataSource,
			bool persistSecurityInfo, string initialCatalog, string password)
		{
			string root = HttpRuntime.AppDomainAppPath;
			userListFileName = (root == null) ? dataSource : Path.Combine(root, dataSource);
		}

		/// <summary>
		/// True when the ID and the password match a line of the user list; userNumber is then
		/// the line's number among the users, counted from 1, and 0 otherwise.
		/// </summary>
		public bool IsValidLoginID(int contentsID, string id, string password, out int userNumber)
		{
			userNumber = 0;
			int number = 0;
			foreach (string line in File.ReadAllLines(userListFileName))
			{
				string trimmed = line.Trim();
				if (trimmed.Length == 0 || trimmed.StartsWith("#"))
				{
					continue;
				}
				number++;
				string[] fields = trimmed.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 2 && fields[0] == id && fields[1] == password)
				{
					userNumber = number;
					return true;
				}
			}
			return false;
		}
	}
}
