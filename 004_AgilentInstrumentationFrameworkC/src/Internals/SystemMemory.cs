/*
 * Redivides the system's memory pages between storage and program RAM from a percentage given
 * through a write-only property. The setter calls a private method and routes any exception to the
 * framework's handler instead of the caller. The method reads the current division, computes a
 * page count, clamps it between used storage and a 32-page margin, and maps the native result code
 * to an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.Instrumentation.Framework.Core.Internals
{
	public class SystemMemory
	{
		/// <summary>
		/// These are the result codes of SetSystemMemoryDivision. The switch below matches the same
		/// values as literals.
		/// </summary>
		private const int SYSMEM_CHANGED = 0;
		private const int SYSMEM_MUSTREBOOT = 1;
		private const int SYSMEM_REBOOTPENDING = 2;
		private const int SYSMEM_FAILED = 3;

		[DllImport( "coredll.dll", SetLastError = true )]
		private static extern int GetLastError( );

		[DllImport( "coredll.dll", SetLastError = true )]
		extern static bool GetSystemMemoryDivision( ref int lpdwStorePages, ref int lpdwRamPages, ref int lpdwPageSize );
		
		[DllImport( "coredll.dll", SetLastError = true )]
		extern static int SetSystemMemoryDivision( int dwStorePages );

		[DllImport( "coredll.dll", SetLastError = true )]
		extern static bool GetStoreInformation( ref STORE_INFORMATION lpsi );

		private struct STORE_INFORMATION
		{
			internal UInt32 dwStoreSize;
			internal UInt32 dwFreeSize;
		}

        /// <summary>
        /// These hold the last division read by GetSystemMemoryDivision and are refreshed on each
        /// set.
        /// </summary>
        private static int m_StoragePages = 0;
        private static int m_RamPages = 0;
        private static int m_PageSize = 0;


		public class SystemMemoryException : Exception
		{
			public SystemMemoryException() {}
			public SystemMemoryException( string Message ) : base( Message ){}
			public SystemMemoryException( string Message, Exception InnerException ) : base ( Message, InnerException ){}
		}


        public static double ProgramStoragePerc
        {
            set
            {
                // Errors, including an out-of-range value, go to HandleException.Process and are
                // not rethrown.
                try { SetProgramStoragePerc(value); }
                catch (Exception ex) { Agilent.Instrumentation.Framework.Core.Exceptions.HandleException.Process("SystemMemory.cs - SetProgramStoragePerc() : " + ex.Message); }
            }
        }


		private static void SetProgramStoragePerc( double perc )
		{
				// Both bounds are inclusive, so 0 and 100 are accepted.
				if ( (perc < 0) || (perc > 100) )
				{
					throw new SystemMemoryException("System memory ratio is out of range.");
				}

				if ( GetSystemMemoryDivision( ref m_StoragePages, ref m_RamPages, ref m_PageSize ) )
				{
					double NewRamPages, UsedPages;
					double MinPages;
					// For example, 6000 RAM pages plus 4000 store pages at 30 percent gives 10000
					// × 0.7 = 7000 pages.
					NewRamPages = (m_RamPages + m_StoragePages) * (1 - perc / 100);

					STORE_INFORMATION store;
					store = new STORE_INFORMATION();
					GetStoreInformation(ref store);
					// Long integer division truncates. For example, 1,000,000 used bytes with
					// 4096-byte pages gives 244.
					UsedPages = (Int64)(store.dwStoreSize - store.dwFreeSize) / m_PageSize;

					// This cap always leaves 32 pages of the total. With 10000 pages in all it is
					// 9968, so 0 percent (10000) is clamped to 9968.
					MinPages = m_StoragePages + m_RamPages - 32;

					// The floor is applied before the cap, so the cap wins when both apply.
					if (NewRamPages < UsedPages) NewRamPages = UsedPages + 32;
					if (NewRamPages > MinPages) NewRamPages = MinPages;

					switch ( SetSystemMemoryDivision( (int)NewRamPages ) )
					{
						case 0 :
							break;
						case 1 :
							throw new SystemMemoryException("System memory ratio cannot be changed until a reboot.");
						case 2 :
							throw new SystemMemoryException("System memory ratio cannot be adjusted further until the reboot occurs.");
						case 3 :
						default:
							throw new SystemMemoryException("Failed to change system memory ratio. Error code : " + GetLastError().ToString() );
					}
				}
				else
				{
					throw new SystemMemoryException("Failed to change system memory ratio.");
				}
		}
	}
}
