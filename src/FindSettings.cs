/*
 * Holds a mail search (sender, subject and body text, a date range, and the red-flag and
 * attachment flags) and decides for each message whether it is hidden. IsMessageFiltered tests the
 * criteria in order and stops at the first failure. Because of that, the body is read only when
 * sender and subject pass; GetBody loads it from the custom folder or from the account's
 * OneMailboxFacade.
 */
using System;

namespace SelteRex.DesktopClient.WPF
{
	#region class FindSettings

	public class FindSettings
	{
		private string _from;
		private string _subject;
		private string _body;

		private string _dateFrom;
		private string _dateTo;

		private bool _attachment;
		private bool _redflag;
		private bool _ignoreFilter;

		/// <summary>
		/// Empty text and dates place no restriction, and IgnoreFilter is true, so a default
		/// instance hides no mail.
		/// </summary>
		public FindSettings()
		{
			_from = string.Empty;
			_subject = string.Empty;
			_body = string.Empty;

			_dateFrom = string.Empty;
			_dateTo = string.Empty;

			_attachment = false;
			_redflag = false;
			_ignoreFilter = true;
		}

		/// <summary>
		/// None of the strings may be null, because IsMessageFiltered calls Equals on each of them.
		/// </summary>
		public FindSettings(string from, string subject, string body, string dateFrom, string dateTo, bool attachment, bool redflag, bool ignorefilter)
		{
			_from = from;
			_subject = subject;
			_body = body;

			_dateFrom = dateFrom;
			_dateTo = dateTo;

			_attachment = attachment;
			_redflag = redflag;
			_ignoreFilter = ignorefilter;
		}

		public string From
		{
			get { return _from; }
			set { _from = value; }
		}

		public string Subject
		{
			get { return _subject; }
			set { _subject = value; }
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

		/// <summary>
		/// Returns true when the mail fails any criterion and should be hidden. An empty criterion
		/// places no restriction. The body is that of the mail's own account (accountInfo is null
		/// in the all-account views), or of the current user folder.
		/// </summary>
		public bool IsMessageFiltered(MailMessage mail, AccountSettings.AccountInfo accountInfo)
		{
			bool bIsFiltered = false;

			// Contains is an ordinal, case-sensitive match, so a sender criterion "bob" does not
			// match "Bob".
			if (!_from.Equals(string.Empty) && !mail.From.Contains(_from))
			{
				bIsFiltered = true;
			}

			if (!bIsFiltered && !_subject.Equals(string.Empty) && !mail.Subject.Contains(_subject))
			{
				bIsFiltered = true;
			}

			if (!bIsFiltered && !_body.Equals(string.Empty) && !GetBody(mail, accountInfo).Contains(_body))
			{
				bIsFiltered = true;
			}

			if (!bIsFiltered && (!_dateFrom.Equals(string.Empty) || !_dateTo.Equals(string.Empty)))
			{
				DateTime dMin = DateTime.MinValue;
				DateTime dMax = DateTime.MaxValue;

				// A DateFrom that does not parse leaves dMin at DateTime.MinValue, so only DateTo
				// bounds the range.
				DateTime.TryParse(_dateFrom, out dMin);
				if (!DateTime.TryParse(_dateTo, out dMax))
				{
					dMax = DateTime.MaxValue;
				}
				else if (dMax.TimeOfDay == TimeSpan.Zero)
				{
					// A date-only upper bound means the whole of that day.
					dMax = dMax.AddDays(1).AddTicks(-1);
				}

				// Both bounds are inclusive. A DateFrom given alone leaves dMax at
				// DateTime.MaxValue, because an empty DateTo fails to parse.
				if (mail.SentDate < dMin || mail.SentDate > dMax)
				{
					bIsFiltered = true;
				}
			}

			// The flags are compared only when IgnoreFilter is false.
			if (!bIsFiltered && !_ignoreFilter && (_redflag != mail.RedFlag || _attachment != mail.HasAttachment))
			{
				// When the flags are compared, both must equal the mail's. With IgnoreFilter
				// false, a RedFlag of false hides flagged mail.
				bIsFiltered = true;
			}

			return bIsFiltered;
		}

		private static string GetBody(MailMessage mail, AccountSettings.AccountInfo accountInfo)
		{
			if (Facade._CurrentCustomFolder != null && mail.Mailbox == "Custom Folders")
			{
				return Facade._CurrentCustomFolder.CreateMessageBodyFile_Ext(mail);
			}
			// The account used is the given one's address, else the mail's own AccountInfo.
			OneMailboxFacade oneFacade = Facade.GetInstance().GetOneMailboxFacade(accountInfo != null ? accountInfo.EmailAddress : mail.AccountInfo);
			// With no facade for the account the body is empty, so any non-empty Body criterion
			// hides the mail.
			return oneFacade == null ? "" : oneFacade.GetMessageBodyString(mail, mail.Mailbox);
		}
	}

	#endregion //  class FindSettings
}
