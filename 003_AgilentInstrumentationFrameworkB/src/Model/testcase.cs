using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
	/// <summary>
	/// Testcase DataRead from xml are stored in this class
	/// </summary>
	public class TestCase
	{
		/// <summary>
		/// Missing XML attributes deserialize as 0, false or null. Duration is summed by
		/// SelfTestList.Initialize.
		/// </summary>
		string name;
		int duration;
		int loSpec;
		int hiSpec;
		bool isAuto;
		bool enableOnDiagnostic;
		bool enableOnIHC;
        bool isMandatory;
        bool isSelected;
		string runDuration;
		string id;
        string result;
        string errDiscription;


		// Name attribute of the TestCase
		[XmlAttribute("Name")]
		public string Name
        {
			get
            {
				return name; 
			}
			set 
			{
				name = value; 
			}
		}
		// Duration attribute of the TestCase
		[XmlAttribute("Duration")]
		public int Duration
		{
			get 
			{
				return duration; 
			}
			set 
			{
				duration = value; 
			}
		}
		// LoSpec attribute of the TestCase
		[XmlAttribute("LoSpec")]
		public int LoSpec
		{
			get 
			{ 
				return loSpec;
			}
			set 
			{ 
				loSpec = value;
			}
		}
		// HiSpec attribute of the TestCase
		[XmlAttribute("HiSpec")]
		public int HiSpec
		{
			get 
			{ 
				return hiSpec; 
			}
			set 
			{ 
				hiSpec = value; 
			}
		}
		// IsAuto attribute of the TestCase
		[XmlAttribute("IsAuto")]
		public bool IsAuto
		{
			get
			{ 
				return isAuto; 
			}
			set
			{
				isAuto = value; 
			}
		}
		// EnableOnDiagnostic attribute of the TestCase
		[XmlAttribute("EnableOnDiagnostic")]
		public bool EnableOnDiagnostic
		{
			get 
			{ 
				return enableOnDiagnostic;
			}
			set 
			{ 
				enableOnDiagnostic = value;
			}
		}
		// EnableOnIHC attribute of the TestCase
		[XmlAttribute("EnableOnIHC")]
		public bool EnableOnIHC
		{
			get 
			{ 
				return enableOnIHC;
			}
			set 
			{ 
				enableOnIHC = value;
			}
		}
		//To check whether it is mandatory testcase or not
		[XmlAttribute("IsMandatory")]
		public bool IsMandatory
		{
			get
			{
				return isMandatory;
			}
			set
			{
				isMandatory = value;
			}
		}
		//To hold the selection state of the testcase
		[XmlAttribute("IsSelected")]
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
			}
		}
		//To hold the duration of the test case
        [XmlAttribute("RunDuration")]
		public string RunDuration
		{
			get
			{
				return runDuration;
			}
			set
			{
				runDuration = value;
			}
		}
		//To hold the ID of the test case
		[XmlAttribute("ID")]
		public string ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
        //To hold the status of the test case
        [XmlAttribute("result")]
        public string Result
        {
            // The attribute is spelled "result" in lower case. SelfTestList writes
            // DiagUserTestStatus.Skipped as text here.
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }
        //To hold the error description of the test case
        [XmlAttribute("ErrDiscription")]
        public string ErrDiscription
        {
            // The file uses the spelling "ErrDiscription", and renaming the attribute would stop
            // existing files from loading it.
            get
            {
                return errDiscription;
            }
            set
            {
                errDiscription = value;
            }
        }
        //TO reset all the member of the test case.
        public void Reset()
        {
            // Clears the outcome and the selection but keeps the specs, flags and ID from the
            // suite file.
            Result = string.Empty;
            ErrDiscription = string.Empty;
            IsSelected = false;
            // RunDuration is reset only when present, so a test whose XML lacked it still
            // serializes without the attribute.
            if (RunDuration != null)
                RunDuration = "0";
        }
	}
}
