/*
 * Holds one revision of an item as display-ready strings, which the constructor computes once and
 * the getters then read. HistoryDateComparer sorts a list of these entries by date. A negative
 * revision number or changeset marks a checked-out revision: the number becomes "CO" and the
 * changeset becomes an empty string.
 */
using System;
using System.Collections;

namespace OfficeFrontend
{
    public class History
	{
        /// <summary>
        /// Joins branch and revision in ShortSpec, and item and branch in FullRevisionSpec.
        /// </summary>
        private const string separator = "#";

        #region Constructors

        public History(
            string itemName,
            string branchName,
            long changeset,
            int revisionNumber,
            string markers,
            string comment,
            string owner,
            DateTime localtime)
		{
            mItemName = itemName;
            mBranchName = branchName;
            mRevisionNumber = revisionNumber;
            mMarkers = markers;
            mComment = comment;
            mOwner = owner;
            mDate = localtime;
            mLocalTimeStamp = localtime.ToString();
            
            // An entry dated today keeps only its time in the short stamp; an entry from any other
            // day keeps only its date.
            if (localtime.Date.Equals(DateTime.Today))
                mShortLocalTimeStamp = localtime.ToLongTimeString();
            else
                mShortLocalTimeStamp = localtime.ToShortDateString();

            // A negative changeset, as given for a checked-out revision, becomes an empty string
            // instead of a number.
            mChangeset = FilterChangeset(changeset);
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return mItemName; }
        }

        public string ShortSpec
        {
            get
            {
                // For example, branch "/main" with revision 3 gives "/main#3", and a checked-out
                // revision gives "/main#CO". SaveRevisionToTmpFile tests for that "#CO" ending to
                // use the working file instead of extracting a revision.
                return mBranchName +
                    separator +
                    GetRevisionNumber();
            }
        }

        string GetRevisionNumber()
        {
            if (mRevisionNumber >= 0)
                return mRevisionNumber.ToString();

            return "CO";
        }

        string FilterChangeset(long changeset)
        {
            if (changeset < 0 )
                return string.Empty;

            return changeset.ToString();
        }

        public string FullRevisionSpec
        {
            get
            {
                // With item "c:\ws\a.pptx", branch "/main" and revision 3 this yields
                // "rev:c:\ws\a.pptx#br:/main#3".
                return
                    "rev:" + 
                    mItemName + 
                    separator + 
                    "br:" + 
                    ShortSpec;
            }
        }

        public string Markers
        {
            get { return mMarkers; }
        }

        public string Comment
        {
            get { return mComment; }
        }

        public string Owner
        {
            get { return mOwner; }
        }

        public DateTime Date
        {
            get { return mDate; }
        }

        public string LocalTimeStamp
        {
            get { return mLocalTimeStamp; }
        }

        public string ShortLocalTimeStamp
        {
            get { return mShortLocalTimeStamp; }
        }

        public string Changeset
        {
            get { return mChangeset; }
        }

        #endregion

        private string mItemName;
        private string mBranchName;
        private int mRevisionNumber;
        private string mMarkers;
        private string mComment;
        private string mOwner;
        private DateTime mDate;
        private string mLocalTimeStamp;
        private string mShortLocalTimeStamp;
        private string mChangeset;
    }

    public class HistoryDateComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            History leftHistory = x as History;
            History rightHistory = y as History;

            // Entries that are null or not a History sort before every real entry, and two such
            // entries tie. Real entries then compare by date ascending, oldest first.
            if (leftHistory == null &&
                rightHistory == null)
                return 0;

            if (leftHistory == null)
                return -1;
            if (rightHistory == null)
                return 1;

            return DateTime.Compare(leftHistory.Date, rightHistory.Date);
        }
    }
}
