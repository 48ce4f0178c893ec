/*
 * Defines the operation steps that a process carries, as objects that XmlSerializer reads and
 * writes. The abstract base holds the shared state, and each subclass fills m_name and
 * m_description in its constructor. Properties marked XmlAttribute are stored as XML attributes,
 * while XmlIgnore ones exist only at run time. Dwell and StartLoop call UpdateDescription whenever
 * their value actually changes. InvokeProcess and Wait hide NoWait with a fixed answer.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.Operations
{
	public abstract class Operation
	{
		/// <summary>
		/// Starts as "Host"; subclasses can replace it through the protected Module setter.
		/// </summary>
		protected string m_module = "Host";
		protected string m_name;
		protected string m_description;

		[XmlAttribute]
		public ushort ID { get; set; }

		[XmlIgnore]
		public string Name
		{
			get { return m_name; }
		}

		[XmlIgnore]
		public string ProcessName { get; set; }

	    [XmlIgnore]
		public string Description
		{
			get { return m_description; }
		}

		[XmlIgnore]
		public string Module
		{
		    get { return m_module; }
            protected set { m_module = value; }
		}

	    [XmlAttribute]
		public bool NoWait { get; set; }

		[XmlIgnore]
		public string DeviceID { get; set; }

		/// <summary>
		/// Indicates whether operation is a breakpoint
		/// </summary>
		[XmlIgnore]
		public bool IsBreakPointEnabled { get; set; }
		/// <summary>
		/// Indicates whether operation is paused at a breakpoint
		/// </summary>
		[XmlIgnore]
		public bool IsPaused { get; set; }

		[XmlIgnore]
		public string ImagePath { get; set; }

		[XmlAttribute]
		public bool IsEnabled { get; set; }

		[XmlAttribute]
		public int RunTime { get; set; }

		[XmlAttribute]
		public int NoteID { get; set; }

		[XmlIgnore]
		public string Note { get; set; }

		[XmlAttribute]
		public uint CustomSetupId { get; set; }

		/// <summary>
		/// The base version copies the name into the description; Dwell overrides it to include its
		/// duration.
		/// </summary>
		public virtual void UpdateDescription()
		{
			m_description = m_name;
		}
	}

	public class InvokeProcess : Operation
	{
		public InvokeProcess()
		{
			m_name = "InvokeProcess";
			m_description = "Invoke process";
		}

		[XmlAttribute]
		public ushort ProcessID { get; set; }

		[XmlAttribute]
		public ProcessBehaviour Type { get; set; }

		/// <summary>
		/// This hides the base property with `new`, so reads through an InvokeProcess (or
		/// ConditionInvoke) reference always return true and assigned values are discarded; a
		/// reference typed as Operation still reaches the base auto-property.
		/// </summary>
		[XmlAttribute]
		public new bool NoWait
		{
			get { return true; }
			set { }
		}
	}

	/// <summary>
	/// Invoke process from Condition table
	/// - Using to determine to invoke either process of false or true.
	/// </summary>
	public class ConditionInvoke : InvokeProcess
	{
		/// <summary>
		/// The condition strings start empty rather than null; NoWait stays fixed at true through
		/// the inherited InvokeProcess property.
		/// </summary>
		public ConditionInvoke()
		{
			m_name = "ConditionInvoke";
			m_description = "Condition invoke";
			ConditionKey = string.Empty;
			ConditionType = string.Empty;
			ConditionValue = string.Empty;
		}

		[XmlAttribute]
		public string ConditionKey { get; set; }

		[XmlAttribute]
		public string ConditionType { get; set; }

		[XmlAttribute]
		public string ConditionValue { get; set; }
		
	}

	/// <summary>
	/// Dwell operation.
	/// </summary>
	public class Dwell : Operation
	{
		public Dwell()
		{
			m_name = "Dwell";
			// Runs while Duration is still 0, so a new Dwell reads "Dwell for 0 s".
			UpdateDescription();
		}

		private int m_duration;
		[XmlAttribute]
		public int Duration
		{
			get { return m_duration; }
			set
			{
				// Assigning the current value returns early and skips the rebuild; setting 30
				// gives "Dwell for 30 s".
				if (m_duration == value)
				{
					return;
				}
				m_duration = value;
				UpdateDescription();
			}
		}

		public override void UpdateDescription()
		{
			m_description = string.Format("Dwell for {0} s", Duration);
		}
	}

	public class EndLoop : Operation
	{
		public EndLoop()
		{
			m_name = "EndLoop";
			m_description = "Loop end";
		}
	}

	/// <summary>
	/// Pause operation.
	/// </summary>
	public class Pause : Operation
	{
		public Pause()
		{
			m_description = "Pause";
		}

		[XmlAttribute]
		public string Info { get; set; }
	}

	public class StartLoop : Operation
	{
		public StartLoop()
		{
			m_name = "StartLoop";
			m_description = "Start loop";
		}

		private uint m_loop;
		[XmlAttribute]
		public uint Loop
		{
			get { return m_loop; }
			set
			{
				if (m_loop == value)
				{
					return;
				}
				m_loop = value;
				UpdateDescription();
			}
		}
	}

	/// <summary>
	/// Wait operation.
	/// </summary>
	public class Wait : Operation
	{
		/// <summary>
		/// Created unsignaled and published once through WaitComplete, whose private setter keeps
		/// the same instance for the object's lifetime; each Set releases one waiter and then
		/// resets.
		/// </summary>
		private System.Threading.AutoResetEvent m_waitComplete = new System.Threading.AutoResetEvent(false);
		public Wait()
		{
			m_name = "Wait";
			m_description = "Wait";
			WaitComplete = m_waitComplete;
		}

		[XmlAttribute]
		public ushort TargetID { get; set; }

		[XmlAttribute]
		public new bool NoWait
		{
			// Reads through a Wait reference always return false, and the setter ignores its
			// value.
			get { return false; }
			set { }
		}

		[XmlIgnore]
		public System.Threading.AutoResetEvent WaitComplete { get; private set; }
	}
}
