namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
	/// <summary>
	/// Sop version from xml are stored in this class
	/// </summary>
	public class ModulesVersion
	{
		/// <summary>
		/// Every version is kept as raw text and is never parsed or compared here. The attribute
		/// names differ in case from the property names and must match the file exactly.
		/// </summary>
		string gantryX;
		string gantryY;
		string gantryZ;
		string pipette;
		string pcr;
		string pcrHottopX;
		string pcrHottopZ;
		string heater;
		string shaker;
		string magnetX;
		string magnetZ;
		string chiller;
		string powerdist;
		string barcode;
		/// <summary>
		/// gantryX version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Gantry_X")]
		public string GantryX
		{
			get
			{
				return gantryX;
			}
			set
			{
				gantryX = value;
			}
		}
		/// <summary>
		/// gantryY version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Gantry_Y")]
		public string GantryY
		{
			get
			{
				return gantryY;
			}
			set
			{
				gantryY = value;
			}
		}
		/// <summary>
		/// gantryZ version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Gantry_Z")]
		public string GantryZ
		{
			get
			{
				return gantryZ;
			}
			set
			{
				gantryZ = value;
			}
		}
		/// <summary>
		/// pipette version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("Pipette")]
		public string Pipette
		{
			get
			{
				return pipette;
			}
			set
			{
				pipette = value;
			}
		}
		/// <summary>
		/// pcr version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("PCR")]
		public string Pcr
		{
			get
			{
				return pcr;
			}
			set
			{
				pcr = value;
			}
		}
		/// <summary>
		/// pcrhottopX version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("PCR_HOTTOP_X")]
		public string PcrHottopX
		{
			get
			{
				return pcrHottopX;
			}
			set
			{
				pcrHottopX = value;
			}
		}
		/// <summary>
		/// pcrhottopZ version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("PCR_HOTTOP_Z")]
		public string PcrHottopZ
		{
			get
			{
				return pcrHottopZ;
			}
			set
			{
				pcrHottopZ = value;
			}
		}
		/// <summary>
		/// heater version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("HEATER")]
		public string Heater
		{
			get
			{
				return heater;
			}
			set
			{
				heater = value;
			}
		}
		/// <summary>
		/// shaker version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("SHAKER")]
		public string Shaker
		{
			get
			{
				return shaker;
			}
			set
			{
				shaker = value;
			}
		}
		/// <summary>
		/// magnetX version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("MAGNET_X")]
		public string MagnetX
		{
			get
			{
				return magnetX;
			}
			set
			{
				magnetX = value;
			}
		}
		/// <summary>
		/// magnetZ version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("MAGNET_Z")]
		public string MagnetZ
		{
			get
			{
				return magnetZ;
			}
			set
			{
				magnetZ = value;
			}
		}
		/// <summary>
		/// chiller version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("CHILLER")]
		public string Chiller
		{
			get
			{
				return chiller;
			}
			set
			{
				chiller = value;
			}
		}
		/// <summary>
		/// powerdist version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("POWERDIST")]
		public string Powerdist
		{
			get
			{
				return powerdist;
			}
			set
			{
				powerdist = value;
			}
		}
		/// <summary>
		/// barcode version attribute of the Modules
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("BARCODE")]
		public string Barcode
		{
			get
			{
				return barcode;
			}
			set
			{
				barcode = value;
			}
		}
		/// <summary>
		/// Empty strings rather than null keep every attribute present when the object is
		/// serialized again. Null string attributes are left out by XmlSerializer.
		/// </summary>
		public void Reset()
		{
			GantryX = string.Empty;
			GantryY = string.Empty;
			GantryZ=string.Empty;
			Pipette=string.Empty;
			Pcr=string.Empty;
			PcrHottopX=string.Empty;
			PcrHottopZ=string.Empty;
			Heater=string.Empty;
			Shaker=string.Empty;
			MagnetX=string.Empty;
			MagnetZ=string.Empty;
			Chiller=string.Empty;
			Powerdist=string.Empty;
			Barcode=string.Empty;
		}
	}
}
