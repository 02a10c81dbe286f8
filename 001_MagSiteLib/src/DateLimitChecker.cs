/*
 * Throws once the current time reaches the limit; a time equal to the limit already counts as
 * expired.
 */
using System;

namespace MagSiteLib {
	public class DateLimitChecker {
		public static void Check(DateTime now, DateTime limitDate) {
			if (DateTime.Compare(now, limitDate) >= 0) {
				throw new ApplicationException("利用期限を過ぎているため、利用することはできません。利用期限: " + limitDate.ToString());
			}
		}
	}
}
