/*
 * Holds an ordered, indexable list of TElDNSQuestion objects on top of an ArrayList. The list
 * creates the items itself through Add and Insert and offers copying, removal and lookup.
 */
using System;
using System.Collections;
using SBDNSSECTypes;


namespace SBDNSSEC
{
	/// <summary>
	/// This namespace contains types used by DNSSEC query objects.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElDNSQuestionList
	{
		internal ArrayList FList;

		public TElDNSQuestionList()
		{
			FList = new ArrayList();
		}

		internal int GetCount()
		{
			return FList.Count;
		}

		internal TElDNSQuestion GetItem(int Index)
		{
			return FList[Index] as TElDNSQuestion;
		}

		/// <summary>
		/// If adding fails, the new question is freed before the exception is rethrown.
		/// </summary>
		public TElDNSQuestion Add()
		{
			TElDNSQuestion Question = new TElDNSQuestion();
			try
			{
				FList.Add(Question);
			}
			catch
			{
				object TempObj = Question;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Question = TempObj as TElDNSQuestion;
				throw;
			}
			return Question;
		}

		public virtual void Assign(TElDNSQuestionList Source)
		{
			// Existing items are dropped first, then each source question is copied into a new
			// item in the same order.
			Clear();
			for (int i = 0; i < Source.Count; ++i)
				Add().Assign(Source[i]);
		}

		public void Clear()
		{
			if (FList.Count > 0)
			{
				// Entries are nulled from the end before the list is emptied; unlike Delete, this
				// does not free the questions.
				for (int i = FList.Count - 1; i >= 0; --i)
				{
					if (FList[i] != null)
						FList[i] = null;
				}
				FList.Clear();
			}
		}

		public void Delete(int Index)
		{
			// An out-of-range index throws from ArrayList before anything is freed. After removal
			// the question is freed, so callers must stop using it.
			TElDNSQuestion Question = FList[Index] as TElDNSQuestion;
			FList.RemoveAt(Index);
			object TempObj = Question;
			SBUtils.__Global.FreeAndNil(ref TempObj);
			Question = TempObj as TElDNSQuestion;
		}

		public int IndexOf(TElDNSQuestion Question)
		{
			return FList.IndexOf(Question);
		}

		public TElDNSQuestion Insert(int Index)
		{
			TElDNSQuestion Question = new TElDNSQuestion();
			try
			{
				FList.Insert(Index, Question);
			}
			catch
			{
				object TempObj = Question;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Question = TempObj as TElDNSQuestion;
				throw;
			}
			return Question;
		}

		public int Remove(TElDNSQuestion Question)
		{
			// Unlike Delete, this only detaches the question without freeing it. It returns the
			// former index, or -1 when the question is absent.
			int Index = FList.IndexOf(Question);
			if (Index >= 0)
				FList.RemoveAt(Index);
			return Index;
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElDNSQuestion this[int Index]
		{
			get
			{
				return GetItem(Index);
			}
		}
	}
}
