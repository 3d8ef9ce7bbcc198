/*
 * Holds the criteria of a note search and tests notes against them. IsNoteFiltered returns true
 * when a note fails any criterion, so true means the note is left out. The checks run in a fixed
 * order: title, body, date range, then flags. Each check runs only while the note still passes, so
 * the body, which has to be opened from its folder, is read only for notes whose title matches.
 */
using System;
using System.Linq;

namespace SelteRex.DesktopClient.WPF
{
	#region class FindNoteSettings

	public class FindNoteSettings
	{
		private string _title;
		private string _body;

		private string _dateFrom;
		private string _dateTo;

		private bool _attachment;
		private bool _redflag;
		private bool _ignoreFilter;

		public FindNoteSettings()
		{
			_title = string.Empty;
			_body = string.Empty;

			_dateFrom = string.Empty;
			_dateTo = string.Empty;

			_attachment = false;
			_redflag = false;
			_ignoreFilter = true;
		}

		public FindNoteSettings(string title, string body, string dateFrom, string dateTo, bool attachment, bool redflag, bool ignorefilter)
		{
			_title = title;
			_body = body;

			_dateFrom = dateFrom;
			_dateTo = dateTo;

			_attachment = attachment;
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

		public bool Attachment
		{
			get { return _attachment; }
			set { _attachment = value; }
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

		public bool IsNoteFiltered(NoteInfo noteInfo)
		{
			bool bIsFiltered = false;

			// Contains is case-sensitive, and an empty title or body skips its test.
			if ( !bIsFiltered
				&& ! _title.Equals(string.Empty)
				&& !noteInfo.Title.Contains(_title)
				)
			{
				bIsFiltered = true;
			}

			if ( !bIsFiltered
				&& ! _body.Equals(string.Empty)
				&& !BodyContains(noteInfo)
				)
			{
				bIsFiltered = true;
			}

			if (!bIsFiltered
				&& (! _dateFrom.Equals(string.Empty) || ! _dateTo.Equals(string.Empty)) )
			{
				DateTime dMin = DateTime.MinValue;
				DateTime dMax = DateTime.MaxValue;

				// A failed parse, as with an empty DateFrom, leaves dMin at DateTime.MinValue, so
				// there is no lower bound.
				DateTime.TryParse( _dateFrom, out dMin );
				if (!DateTime.TryParse( _dateTo, out dMax ))
				{
					dMax = DateTime.MaxValue;
				}
				else if (dMax.TimeOfDay == TimeSpan.Zero)
				{
					// A DateTo parsed as midnight becomes the next midnight minus one tick,
					// 23:59:59.9999999 of the same day; a DateTo with a time, such as 17:30, is
					// kept as it is.
					dMax = dMax.AddDays(1).AddTicks(-1);
				}

				// Both bounds are inclusive. A date-only upper bound means the whole of that day.
				if (noteInfo.Date < dMin || noteInfo.Date > dMax)
				{
					bIsFiltered = true;
				}
			}

			// The flags are compared only when IgnoreFilter is false, and the default constructor
			// sets it to true.
			if (!bIsFiltered && !_ignoreFilter && (_redflag != noteInfo.RedFlag || _attachment != noteInfo.HasAttachments))
			{
				// Both flags must equal the note's. With RedFlag true and Attachment false, a
				// flagged note that has attachments is left out.
				bIsFiltered = true;
			}

			return bIsFiltered;

		}

		/// <summary>
		/// A note whose folder is not loaded has no body to search.
		/// </summary>
		private bool BodyContains(NoteInfo noteInfo)
		{
			NotesFolder notesFolder = NoteView._AllNotesFoldersNode.GetNotesFolderByName(noteInfo.FolderName);
			// The body is opened through its folder in NoteView._AllNotesFoldersNode, and this
			// Contains is case-sensitive too.
			return notesFolder != null && notesFolder.OpenNoteBodyText(noteInfo).Contains(_body);
		}
	}

	#endregion //  class FindNoteSettings
}
