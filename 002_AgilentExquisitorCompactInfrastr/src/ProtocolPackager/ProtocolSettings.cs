using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.Infrastructure.ProtocolPackager
{
	/// <summary>
	/// Setting class for package tool.
	/// </summary>
	public class ProtocolSettings
	{
		/// <summary>
		/// protocol/runorder setting xml collection 
		/// </summary>
		[XmlElement("ProtocolSetting")]
		public List<ProtocolSetting> SettingCollection { get; set; }
	}
}
