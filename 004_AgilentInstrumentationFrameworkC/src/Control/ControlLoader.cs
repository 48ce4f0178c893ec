/*
 * Builds UIPropertiesBase entries from XML layout nodes and appends them to a ControlCollection
 * that later creates the real controls. CreateControl asks the UIPropertiesLoader singleton for a
 * properties object matching the component type. When the node's style attribute contains '#', it
 * points the shared CXML.StyleNode at the root of an external style document, lets the properties
 * object initialize itself from the node, and then clears the shared node. Style files are looked
 * up in a folder named after the primary screen resolution. Each entry's parent is stored by name,
 * and ControlCollection resolves that name at load time.
 */
namespace Agilent.Instrumentation.Framework.Core.Control
{

	using System;
	using System.Windows.Forms;
	using System.Xml;
	using System.IO;
	using System.Reflection;
	using Agilent.Instrumentation.Framework.Core.Settings;
	using Agilent.Instrumentation.Framework.Core.UIControlBase;


	/// <summary>
	/// UI building core
	/// </summary>
	internal class ControlLoader
	{
		private System.Windows.Forms.DialogResult m_dialogResult = System.Windows.Forms.DialogResult.None;
		
		private ControlCollection _colControls;
		private string _formName;
		public System.Windows.Forms.DialogResult DialogResult 
		{
			get { return m_dialogResult; }
			set 
			{
				if (m_dialogResult != value) 
				{
					m_dialogResult = value;
				}
			}
		}
		private Object objPluginClass = null;
		public Object PluginClass
		{
			get{return objPluginClass;}
		}

		private bool isSingleton = false;
		public bool SingletonForm
		{
			set{isSingleton = value;}
			get{return isSingleton;}
		}

		/// <summary>
		/// The value is computed once per instance; a 1024 by 768 primary screen gives "1024x768".
		/// </summary>
		private string Resolution_Prefix = Screen.PrimaryScreen.Bounds.Width+"x"+Screen.PrimaryScreen.Bounds.Height;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="AppName"></param>
		public ControlLoader( string AppName )
		{
			this.FormName = AppName;
			this._colControls = new ControlCollection( AppName );
		}

		public string FormName
		{
			set{this._formName = value;}
			get{return this._formName;}
		}

		public ControlCollection Controls
		{
			get{return _colControls;}
		}



		/// <summary>
		/// Call by CreateControl to create all sub control in this form.
		/// </summary>
		/// <param name="ParentComponent"></param>
		/// <param name="ComponentType"></param>
		/// <param name="ComponentName"></param>
		/// <param name="StyleNode"></param>
		/// <param name="HandleClass"></param>
		/// <param name="FormName"></param>
		/// <returns></returns>
		public object CreateControl(object ParentComponent, string ComponentType, string ComponentName, XmlNode StyleNode, string HandleClass, string FormName )
		{
			UIPropertiesBase objProps = null;
			XmlDocument StyleDocument = null;
			try
			{
				// The FormName parameter shadows the property of the same name, so the caller's
				// value is used here.
				objProps = UIPropertiesLoader.getInstance().CreatePropertiesClass( ComponentType, ComponentName, FormName );

				// The path is the assembly folder, then AppFolder, then the resolution prefix and
				// a slash.
				string StylesDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + AppSetting.AppFolder + Resolution_Prefix + "/";

				string StyleFilename = CXML.GetAttribute( StyleNode, "style");
				if( StyleFilename != "" )
				{
					// style file has #, so it's from a style file
					if( StyleFilename.IndexOf("#") != -1 )
					{
						// Only the text before the first '#' names the file: "main.xml#button"
						// loads "main.xml", and this method does not read the part after the '#'.
						string StyleName = StyleFilename.Substring(0, StyleFilename.IndexOf("#"));
						StyleDocument = new XmlDocument();
						StyleDocument.Load( StylesDirectory + StyleName );

						XmlNode node = StyleDocument.DocumentElement;
						// CXML.StyleNode is static and shared, and it stays non-null only until
						// InitializerThis returns.
						CXML.StyleNode = node;
					}
					else
					{
						// Style file has no # sign... It's si style info on this node tag
						CXML.StyleNode = null;
					}
				}
				else
				{
					CXML.StyleNode = null;
				}
				
				
				objProps.InitializerThis( StyleNode, HandleClass );

				CXML.StyleNode = null;
				StyleDocument = null;

				// The parent must be a UIPropertiesBase, as returned by an earlier call, because
				// only its Name is kept as the link.
				if (ParentComponent != null)
					objProps.Parent = ((UIPropertiesBase)ParentComponent).Name;
				else 
					objProps.Parent = string.Empty;

				this._colControls.Add( objProps );
			}
			catch(System.Exception e)
			{
				// An exception skips the Add and can also skip the reset of CXML.StyleNode; the
				// returned object may be null or only partly initialized.
				Exceptions.HandleException.Process("ControlLoader.cs - CreateControl() : " + e.Message);
			}
			return objProps;
		}
	}
}
