/*
 * Holds what a caller hands to a background thread as one object: its inputs and the result it
 * writes back. A base class carries the shared fields, and two subclasses add what a save or an
 * open needs.
 */
using System.Collections.Generic;
using System.IO;
using ContentManager.Configuration;
using System.Globalization;

namespace DataProxy
{
    internal class ThreadData
    {
        public ThreadData()
        {
            // A new instance starts as successful with no error text, so a worker only has to
            // change these on failure.
            Result   = true;
            ErrMsg   = string.Empty;
        }

        #region Properties
        public bool             Result { get; set; }
        public bool             ReadOnly { get; set; }
        public string           ErrMsg { get; set; }
        public DirectoryInfo    Dir { get; set; }
        public CultureInfo      CultInfo { get; set; }
        public IList<GlobalTypes.eType> _Avoid;
        public IList<GlobalTypes.eType> Avoid
        {
            // The list is created on first read, so callers can add to Avoid without a null check;
            // assigning null makes the next read return a fresh empty list.
            get { if (_Avoid == null) { _Avoid = new List<GlobalTypes.eType>(); } return _Avoid; }
            set { _Avoid = value; }
        }
        #endregion
    }

    internal class SaveThreadData : ThreadData
    {
        #region Properties
        public FileInfo File { get; set; }
        public byte[] Password { get; set; }
        public byte[] PublicKey { get; set; }
        #endregion
    }//class SaveThreadData

    internal class OpenThreadData : ThreadData
    {
        #region Properties
        public FileInfo File { get; set; }
        public bool Encrypted { get; set; }
        #endregion
    }//class OpenThreadData

}//namespace DataProxy
