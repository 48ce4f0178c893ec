/*
 * Defines the error type, a per-entry metadata record and a read-only entry list for the virtual
 * file system adapter, plus shared constants for open-mode flags and error codes.
 * TElVFSEntryInformation holds one entry's metadata and can copy another entry's with Assign.
 * TElVFSEntryInformationList wraps an ArrayList and exposes only a count and indexed reads. Each
 * error code is a facility base plus a flag plus an offset.
 */
using System;
using System.Collections;
using SBUtils;

namespace SBCustomFSAdapter
{
	/* class EElVFSAdapterError */
	/// <summary>
	/// Contains information about errors and the code of the error.
	/// </summary>
	public class EElVFSAdapterError : ESecureBlackboxError
	{
		public EElVFSAdapterError(string Message) : base(Message)
		{
		}

		/// <summary>
		/// Passes message, code and the extra Fake argument unchanged to ESecureBlackboxError.
		/// </summary>
		public EElVFSAdapterError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public EElVFSAdapterError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message,
																											Code,
																											InsertCodeToErrorMessage,
																											Fake)
		{
		}
	}

	/* TElVFSEntryInformation */
	/// <summary>
	/// Information about an entry.
	/// </summary>
	public class TElVFSEntryInformation
	{
		public int AccessMode
		{
			get => FAccessMode;
			set => FAccessMode = value;
		}

		public int Attributes
		{
			get => FAttributes;
			set => FAttributes = value;
		}

		public DateTime DateAccessed
		{
			get => FDateAccessed;
			set => FDateAccessed = value;
		}

		public DateTime DateCreated
		{
			get => FDateCreated;
			set => FDateCreated = value;
		}

		public DateTime DateModified
		{
			get => FDateModified;
			set => FDateModified = value;
		}

		public TSBFileType FileType
		{
			get => FFileType;
			set => FFileType = value;
		}

		public string Name
		{
			get => FName;
			set => FName = value;
		}

		public string FullName
		{
			get => FFullName;
			set => FFullName = value;
		}

		public string OwnerName
		{
			get => FOwnerName;
			set => FOwnerName = value;
		}

		public long Size
		{
			get => FSize;
			set => FSize = value;
		}
		protected int FAccessMode;
		protected int FAttributes;
		protected DateTime FDateAccessed, FDateCreated, FDateModified;
		protected TSBFileType FFileType;
		protected string FName;
		protected string FFullName;
		protected string FOwnerName;
		protected long FSize;

		/// <summary>
		/// Copies every field from Source, so both objects then hold equal values; a null Source
		/// throws NullReferenceException at the first read. OwnerName goes through its setter,
		/// which stores into FOwnerName just like the direct assignments.
		/// </summary>
		public void Assign(TElVFSEntryInformation Source)
		{
			TElVFSEntryInformation _t = this;
			FAccessMode = Source.AccessMode;
			FAttributes = Source.Attributes;
			FDateAccessed = Source.DateAccessed;
			FDateCreated = Source.DateCreated;
			FDateModified = Source.DateModified;
			FFileType = Source.FileType;
			FName = Source.Name;
			FFullName = Source.FullName;
			_t.OwnerName = Source.OwnerName;
			FSize = Source.Size;
		}
	}

	/* TElVFSEntryInformationList */
	/// <summary>
	/// List of information about entries.
	/// </summary>
	public class TElVFSEntryInformationList
	{
		/// <summary>
		/// Starts empty; nothing in this class adds items, so Count reads 0 until something writes
		/// into FList, which subclasses and code in the assembly can reach.
		/// </summary>
		public TElVFSEntryInformationList() => FList = new ArrayList();

		public int Count
		{
			get
			{
				TElVFSEntryInformationList _t = this;
				return _t.GetCount();
			}
		}
		public TElVFSEntryInformation this[int index]
		{
			get
			{
				TElVFSEntryInformationList _t = this;
				return _t.GetItem(index);
			}
		}
		protected internal ArrayList FList;

		protected internal int GetCount() => FList.Count;

		/// <summary>
		/// The as-cast yields null for an item that is not a TElVFSEntryInformation; an index
		/// outside 0..Count-1 makes ArrayList throw ArgumentOutOfRangeException.
		/// </summary>
		protected internal TElVFSEntryInformation GetItem(int index) => FList[index] as TElVFSEntryInformation;
	}

	#region Auxiliary code

	//Constant definitions for the portability between different VFS formats

	public class __Global
	{
		/// <summary>
		/// Open flags are separate bits and combine with OR, e.g. fileOpenRead | fileOpenCreate =
		/// 0x05. SB_VFS_ERROR_FILE_NOT_FOUND = 102400 + 1024 + 2 = 103426, while
		/// SB_VFS_UNSPECIFIED_ERROR uses the custom flag: 102400 + 2048 = 104448.
		/// </summary>
		public const int
			fileOpenRead = 0x00000001,
			fileOpenWrite = 0x00000002,
			fileOpenCreate = 0x00000004,
			fileOpenAppend = 0x00000008,
			fileOpenTruncate = 0x00000010,
			ERROR_FACILITY_VFS = 102400,
			ERROR_VFS_ERROR_FLAG = 1024,
			ERROR_VFS_CUSTOM_ERROR_FLAG = 2048,
			SB_VFS_ERROR_FILE_NOT_FOUND = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 2,
			SB_VFS_ERROR_PATH_NOT_FOUND = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 3,
			SB_VFS_ERROR_ACCESS_DENIED = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 5,
			SB_VFS_ERROR_WRITE_PROTECT = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 19,
			SB_VFS_ERROR_ERROR_CRC = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 23,
			SB_VFS_ERROR_NOT_SUPPORTED = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 50,
			SB_VFS_ERROR_INVALID_PARAMETER = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 87,
			SB_VFS_ERROR_NO_MEDIA = ERROR_FACILITY_VFS + ERROR_VFS_ERROR_FLAG + 1112,
			SB_VFS_UNSPECIFIED_ERROR = ERROR_FACILITY_VFS + ERROR_VFS_CUSTOM_ERROR_FLAG;
	}

	/// <summary>
	/// Inherits the constants, so they can be reached as Unit.fileOpenRead as well as
	/// __Global.fileOpenRead.
	/// </summary>
	public class Unit : __Global
	{
	}

	#endregion
}
