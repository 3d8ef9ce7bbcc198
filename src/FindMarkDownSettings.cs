/*
 * Holds markdown search criteria and decides whether a MarkDownInfo is excluded from results.
 * IsMarkDownFiltered checks title, body text, date range and red flag in that order. Once any
 * check rejects the item, the later checks are skipped. Empty text criteria impose no condition.
 */
using System;
using System.Linq;

namespace SelteRex.DesktopClient.WPF
{
	#region class FindMarkDownSettings

	public class FindMarkDownSettings
	{
		private string _title;
		private string _body;

		private string _dateFrom;
		private string _dateTo;

		private bool _redflag;
		private bool _ignoreFilter;

		/// <summary>
		/// With empty strings and IgnoreFilter true, no check applies, so IsMarkDownFiltered
		/// returns false for every item.
		/// </summary>
		public FindMarkDownSettings()
		{
			_title = string.Empty;
			_body = string.Empty;

			_dateFrom = string.Empty;
			_dateTo = string.Empty;

			_redflag = false;
			_ignoreFilter = true;
		}

		public FindMarkDownSettings(string title, string body, string dateFrom, string dateTo, bool redflag, bool ignorefilter)
		{
			_title = title;
			_body = body;

			_dateFrom = dateFrom;
			_dateTo = dateTo;

			_redflag = redflag;
			_ignoreFilter = ignorefilter;
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public string Body
		{
			get { return _body; }
			set { _body = value; }
		}

		public string DateFrom
		{
			get { return _dateFrom; }
			set { _dateFrom = value; }
		}

		public string DateTo
		{
			get { return _dateTo; }
			set { _dateTo = value; }
		}

		public bool RedFlag
		{
			get { return _redflag; }
			set { _redflag = value; }
		}

		public bool IgnoreFilter
		{
			get { return _ignoreFilter; }
			set { _ignoreFilter = value; }
		}

		/// <summary>
		/// Returns true when the item fails a criterion. Text matches are case-sensitive substring
		/// tests.
		/// </summary>
		public bool IsMarkDownFiltered(MarkDownInfo markDownInfo)
		{
			bool bIsFiltered = false;

			if ( !bIsFiltered
				&& ! _title.Equals(string.Empty)
				&& !markDownInfo.Title.Contains(_title)
				)
			{
				bIsFiltered = true;
			}

			// The body text is only loaded from its folder when the title check has passed.
			if ( !bIsFiltered
				&& ! _body.Equals(string.Empty)
				&& !MarkDownView._AllMarkDownsFoldersNode.GetMarkDownsFolderByName(markDownInfo.FolderName).OpenMarkDownBodyText(markDownInfo).Contains(_body)
				)
			{
				bIsFiltered = true;
			}

			if (!bIsFiltered
				&& (! _dateFrom.Equals(string.Empty) || ! _dateTo.Equals(string.Empty)) )
			{
				DateTime dMin = DateTime.MinValue;
				DateTime dMax = DateTime.MaxValue;

				// On a failed parse, dMin becomes DateTime.MinValue, so unparsable text means no
				// lower bound.
				DateTime.TryParse( _dateFrom, out dMin );
				if (!DateTime.TryParse( _dateTo, out dMax ))
				{
					dMax = DateTime.MaxValue;
				}
				else if (dMax.TimeOfDay == TimeSpan.Zero)
				{
					// A bound parsed at midnight is moved to one tick before the next midnight.
					dMax = dMax.AddDays(1).AddTicks(-1);
				}

				// Both bounds are inclusive. A date-only upper bound means the whole of that day.
				if (markDownInfo.Date < dMin || markDownInfo.Date > dMax)
				{
					bIsFiltered = true;
				}
			}

			// The red flag must equal the item's flag only when IgnoreFilter is false.
			if (!bIsFiltered && !_ignoreFilter &&  _redflag != markDownInfo.RedFlag )
			{
				bIsFiltered = true;
			}

			return bIsFiltered;

		}
	}

	#endregion //  class FindMarkDownSettings
}
