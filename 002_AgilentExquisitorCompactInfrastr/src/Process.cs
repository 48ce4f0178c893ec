/*
 * A process is an XML-serialized group of operations with its own ID, handler and wait references.
 * Its four int references start at -1 when nothing is assigned. Its operations are written as
 * repeated "Operation" elements rather than as a wrapped array.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
	public class Process : NamedObject
	{
		/// <summary>
		/// The -1 defaults stand for "not set" until a value is assigned or read from XML.
		/// </summary>
		private int m_runTime = -1;
		private int m_waitProcess = -1;
		private int m_interruptHandler = -1;
		private int m_errorHandler = -1;

		[XmlAttribute]
		public ushort ID { get; set; }

		[XmlAttribute]
		public int ErrHandler
		{
		    get
		    {
		        return m_errorHandler;
		    }
		    set
		    {
		        m_errorHandler = value;
		    }
		}

		[XmlAttribute]
		public int IntHandler
		{
		    get
		    {
		        return m_interruptHandler;
		    }
		    set
		    {
		        m_interruptHandler = value;
		    }
		}

		[XmlAttribute]
		public int RunTime
		{
		    get
		    {
		        return m_runTime;
		    }
		    set
		    {
		        m_runTime = value;
		    }
		}

		[XmlAttribute]
		public int WaitProcess
		{
			get
			{
				return m_waitProcess;
			}
			set
			{
				m_waitProcess = value;
			}
		}

		[XmlAttribute]
		public bool IsInvokedProcess { get; set; }

		[XmlElement(ElementName = "Operation")]
		public List<Operation> Operations { get; set; }
    }
}
