using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Agilent.Exquisitor.Compact.Infrastructure.TunableProperty;
using Agilent.Common.Compact.Logging;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
	/// <summary>
	/// Root of a run protocol: sections of processes plus a condition table and run times recorded
	/// per combination of condition values.
	/// </summary>
	public class Protocol
    {
        private string m_area;
		private string m_pcrOperationTypeName;
	    private ProtocolArea m_protocolArea;
	    private PcrOperationType m_pcrOperationType ;
	    private int m_runTime;

	    /// <summary>
	    /// Lists start empty so the run-time methods can iterate them without null checks, though a
	    /// deserialized null list would replace them.
	    /// </summary>
	    public Protocol()
		{
			Setup = new List<Process>();
			MainProgram = new List<Process>();
            ConditionTable = new List<ConditionEntry>();
			ProtocolRunTime = new List<ProtocolRunTime>();
		    CustomSetupList = new List<CustomSetup>();
		    ErrHandler = -1;
		    IntHandler = -1;
		    ProtocolVersion = string.Empty;
        }

        /// <summary>
        /// The condition list of protocol.
        /// Storing the condition definition for setting.
        /// </summary>
        public List<ConditionEntry> ConditionTable { get; set; }

		/// <summary>
		/// Protocol run time collection.
		/// </summary>
		public List<ProtocolRunTime> ProtocolRunTime { get; set; }

		/// <summary>
		/// Custom setup list - extended user baseline setups.
		/// </summary>
		[XmlArray("CustomSetups")]
		[XmlArrayItem("CustomSetup")]
		public List<CustomSetup> CustomSetupList { get; set; }

		/// <summary>
		/// Setup section
		/// </summary>
		public List<Process> Setup { get; set; }

		/// <summary>
		/// MainProgram section
		/// </summary>
		public List<Process> MainProgram { get; set; }

		/// <summary>
		/// Identifier for main error interrupt handler
		/// </summary>
		[XmlAttribute]
		public int ErrHandler { get; set; }

		/// <summary>
		/// Identifier for main interrupt (thermecon done, ...)
		/// </summary>
		[XmlAttribute]
		public int IntHandler { get; set; }

		/// <summary>
		/// Version
		/// </summary>
		[XmlAttribute]
		public string ProtocolVersion { get; set; }

		/// <summary>
		/// Overall run time; Sum of all done operations time from whole protocol.
		/// </summary>
		[XmlAttribute]
		public int RunTime
		{
			// The getter overwrites the stored value with the recorded run time for the current
			// conditions, so a value set earlier only survives when no recorded entry matches.
			get
			{
				m_runTime = Convert.ToInt32(GetRecordRuntime());
				return m_runTime;
			}
			set
			{
				m_runTime = value;
			}
		}

        /// <summary>
        /// Protocol type for xml.
        /// </summary>
        [XmlIgnore]
        public ProtocolArea ProtocolType
		{
            get { return m_protocolArea; }
		}

        /// <summary>
        /// String protocol type for xml.
        /// </summary>
		[XmlAttribute]
        public string ProtocolArea
		{
			get { return m_area; }
			set
			{
				// Any unrecognised or null text maps to MainProgram, while m_area keeps the raw
				// text so it round-trips unchanged.
				m_protocolArea = value switch
				{
					nameof(Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion) => Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.Completion,
					nameof(Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler) => Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.ErrorInterruprHandler,
					_ => Agilent.Exquisitor.Compact.Infrastructure.ProtocolArea.MainProgram,
                };

                m_area = value;
            }
		}

		/// <summary>
		/// PCR operation type for xml.
		/// </summary>
        [XmlIgnore]
        public PcrOperationType PcrOperationType
		{
			get { return m_pcrOperationType; }
		}

		/// <summary>
		/// String PCR operation type for xml.
		/// </summary>
		[XmlAttribute]
        public string PcrOperationTypeName
		{
			get { return m_pcrOperationTypeName; }
			set
			{
				// Unknown or null text maps to None; the raw string is kept for serialization.
				m_pcrOperationType = value switch
				{
					nameof(PcrOperationType.PostCapturePcr) => PcrOperationType.PostCapturePcr,
					nameof(PcrOperationType.PreCapturePcr) => PcrOperationType.PreCapturePcr,
					nameof(PcrOperationType.StructuralVariant) => PcrOperationType.StructuralVariant,
					_ => PcrOperationType.None	
                };

				m_pcrOperationTypeName= value;
			}
		}

        /// <summary>
        /// Gets the execution time of this protocol.
        /// </summary>
        public int GetRecordRuntime()
        {
            // Falls back to the stored run time when no recorded entry matches the current
            // condition values exactly.
            ProtocolRunTime found = FindCurrentProtocolTime();
            if (found != null)
            {
                return found.TotalRuntime;
            }

			return m_runTime;
        }

		/// <summary>
		/// Updates time.
		/// </summary>
		/// <param name="runtime">Run time info.</param>
		public void UpdateRecordRuntime(double runtime)
        {
			// No pcr condition stage >> directly use latest runtime.
			if (ConditionTable.Count == 0)
			{
				RunTime = Convert.ToInt32(runtime);
				return;
			}

            // Append new runtime entry.
            ProtocolRunTime found = FindCurrentProtocolTime();
            if (found == null)
            {
                // Copy current condition table and append to found item of protocol runtime
                ProtocolRunTime item = new ProtocolRunTime();
                // New entries snapshot the condition table by cloning, so later edits to the table
                // do not change the recorded key.
                ProtocolRunTime.Add(item);
                foreach (ConditionEntry entryFound in ConditionTable)
                {
                    item.ConditionEntry.Add(entryFound.Clone());
                }
                item.TotalRuntime = Convert.ToInt32(runtime);

				// Update overal protocol runtime
				RunTime = Convert.ToInt32(runtime);
                return;
            }

            // Update current condition with new runtime
			found.TotalRuntime = Convert.ToInt32(runtime);
			RunTime = found.TotalRuntime;
        }

        /// <summary>
        /// Cleanup protocol recorded runtime.
        /// </summary>
        public void CleanupRecordTime()
        {
            // Removal is deferred to a separate list because the run-time list cannot be changed
            // while it is being enumerated.
            List<ProtocolRunTime> removethisItems = new List<ProtocolRunTime>();

            // Search runtime list and find any items which does not exist in current condition table
			foreach (ProtocolRunTime recordedRunTimeItem in ProtocolRunTime)
			{
				// Mismatched item entries - compare if condition table entry is same.
				if (recordedRunTimeItem.ConditionEntry.Count != ConditionTable.Count)
				{
					removethisItems.Add(recordedRunTimeItem);
					continue;
				}

				foreach (ConditionEntry recordedCondition in recordedRunTimeItem.ConditionEntry)
				{
					// Matching uses key and type only; the value is ignored because each recording
					// stores one particular combination of values.
					bool tableFound = ConditionTable.Exists(table => table.ConditionKey == recordedCondition.ConditionKey && table.ConditionType == recordedCondition.ConditionType);

					// Does recorded runtime item exists in current condition table? - if not, flag as items to be removed.
					if (!tableFound)
					{
						removethisItems.Add(recordedRunTimeItem);
						break;	// done - continue asssesment
					}
				}
			}

            // Loop item to be removed from recorded runtime items.
            removethisItems.ForEach(n =>
            {
                // Logged before removal so IndexOf still finds each item; once removed it would
                // return -1.
                Logger.Instance.LogData(new LogData()
                {
                    Description = string.Format("Found item#{0} obsolete recorded runtime in protocol and it has been removed.", ProtocolRunTime.IndexOf(n) + 1),
                    Class = LogDataType.Trace
                });
            });

			// Remove items
			removethisItems.ForEach(n => ProtocolRunTime.Remove(n));

        }

        /// <summary>
        /// Verify protocol record time.
        /// </summary>
        public void VerifyRecordTime()
        {
            // No record found - skip check.
            if (ConditionTable.Count == 0)
            {
                return;
            }

            // Builds every true/false combination of the conditions and inserts a placeholder for
            // each one that has no recorded run time.
            List<ProtocolRunTime> missingEntries = new List<ProtocolRunTime>();

            // Calculate conditions with matching number of items.
            // E.g. 3 items with 1=0,2=1,3=1
            //      => 2^3 = 2^2 + 2^1 + 2^0 = 4+2+1 = 7 possibilities 
            //         taking number from 0-7 as bit, the entry will be
            //         0 = 0 0 0
            //         1 = 0 0 1
            //         2 = 0 1 0
            //         3 = 0 1 1
            //         4 = 1 0 0
            //         5 = 1 0 1
            //         6 = 1 1 0
            //         7 = 1 1 1
            //         Total 8 possible items needed to check.
            double totalPossibilities = Math.Pow(2, ConditionTable.Count);
            for (int i = 0; i < totalPossibilities; i++)
            {
                // Create dummy list
                missingEntries.Add(new ProtocolRunTime());

                // Convert number to bit
                BitArray numbers = new BitArray(new int[] { i });

                // Create Condition table entry based on bits of the number.
                for (int j = 0; j < ConditionTable.Count; j++)
                {
                    ConditionEntry item = ConditionTable[j];
                    missingEntries[i].ConditionEntry.Add
                    (
                        new ConditionEntry()
                        {
                            ConditionKey = item.ConditionKey,
                            ConditionType = item.ConditionType,
                            ConditionValue = Convert.ToBoolean(numbers[j]).ToString().ToLower()
                        }
                    );
                }

                // Check list item contains relevant runtime - drops off mismatching conditions.
                bool isMatching = false;
                foreach (ProtocolRunTime item in ProtocolRunTime)
                {
                    bool isMatch = true;

					foreach (ConditionEntry entry in missingEntries[i].ConditionEntry)
					{
						ConditionEntry found = item.ConditionEntry.FirstOrDefault(n => n.ConditionKey == entry.ConditionKey && n.ConditionType == entry.ConditionType && n.ConditionValue == entry.ConditionValue);
						if (found == null)
						{
							isMatch = false;
							break;
						}
					}

					// Item matched
					if (isMatch)
					{
						isMatching = true;
						break;
					}
                }

                // Add missing items
                if (!isMatching)
                {
                    // Inserting at i keeps combinations in numeric order when the earlier ones
                    // already exist; an empty ProtocolRunTime is expected to report TotalRuntime
                    // -1.
                    ProtocolRunTime.Insert(i, missingEntries[i]);
                }
            }

            // List the missing entries.
            foreach (ProtocolRunTime entry in ProtocolRunTime)
            {
                if (entry.TotalRuntime == -1)
                {
                    Logger.Instance.LogData(new LogData()
                    {
                        Description = string.Format("Found item#{0} does not have protocol runtime.", ProtocolRunTime.IndexOf(entry) + 1),
                        Class = LogDataType.Warning
                    });
                }
            }
        }

		/// <summary>
		/// Find current protocol runtime entry if any.
		/// </summary>
		/// <returns>Matching protocol runtime entry; Else - null.</returns>
		private ProtocolRunTime FindCurrentProtocolTime()
		{
			foreach (ProtocolRunTime item in ProtocolRunTime)
			{
				bool isMatch = true;
				foreach (var entry in item.ConditionEntry)
				{
					// An entry matches only if every recorded condition, including its value, is
					// present in the current table.
					var conditionItem = ConditionTable.FirstOrDefault(n => n.ConditionKey == entry.ConditionKey && n.ConditionType == entry.ConditionType && n.ConditionValue == entry.ConditionValue);
					if (conditionItem == null)
					{
						isMatch = false;
						break;
					}
				}

				// Item match
				if (isMatch)
				{
					// Found exact match condition entry => return item.
					if (item.ConditionEntry.Count == ConditionTable.Count)
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Check using condition entry invoke - used for time calculation.
        /// Ignoring the conditions that invoke from heart beat.
		/// </summary>
        /// <returns>The condition coming from code.</returns>
		public List<ConditionEntry> CheckUsingConditionEntry()
		{
			List<ConditionEntry> retValue = new List<ConditionEntry>();
			ConditionInvoke condInv = null;
            ConditionEntry invokeProcCondition;
			string conditionKey = string.Empty;

			foreach (Process process in MainProgram)
			{
				foreach (Operation operation in process.Operations)
				{
					if (operation is ConditionInvoke && operation.IsEnabled)
					{
						condInv = operation as ConditionInvoke;
						conditionKey = condInv.ConditionKey;
						
						// These keys are skipped so their conditions do not take part in the time
						// calculation.
						if (conditionKey == "LargeCapture" || conditionKey == "Shearing" || conditionKey == "RNA")
						{
							continue;
						}

                        // Only the first table entry with this key is used, and a key missing from
                        // the table is silently dropped.
                        invokeProcCondition = ConditionTable.FirstOrDefault(x => x.ConditionKey == conditionKey);
                        if (invokeProcCondition != null)
                        {
                            retValue.Add(invokeProcCondition);
                        }
					}
				}
			}
			return retValue;
		}
	}
}
