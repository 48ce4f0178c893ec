/*
 * Holds UIPropertiesBase entries in the order they were added and turns them into a live control
 * tree hosted in a SmoothListbox. Both LoadBegin overloads walk the entries from last to first,
 * call Load on each, collect every loaded control except UIMainLayer ones in the listbox's
 * CurrentLoadedControls, and attach each control to the control loaded from the entry named by its
 * Parent, found through the string indexer. The first entry is the base control, and it must load
 * as a UIMainLayer because its ScrollMethod sets up the listbox. LoadFinalize is a separate pass
 * over the same entries that calls UIFinalizePaint and then Reload on each one.
 */
namespace Agilent.Instrumentation.Framework.Core.Control
{

	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	using Agilent.Instrumentation.Framework.Core.UIControlBase;
	using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;

	/// <summary>
	/// Summary description for ControlCollection.
	/// </summary>
	internal class ControlCollection : System.Collections.CollectionBase
	{
		private string _appName = string.Empty;

		public ControlCollection( string AppName )
		{
			this._appName = AppName;
		}

		/// <summary>
		/// Add a *UIProperties object into the collection
		/// </summary>
		/// <param name="objControlProperties"></param>
		public int Add( UIPropertiesBase objControlProperties )
		{
			// Returns the zero-based position of the new entry, so the first entry added becomes
			// the base used by LoadBegin.
			return InnerList.Add( objControlProperties );
		}

		/// <summary>
		/// Both LoadBegin overloads reset this to null before loading, and no other shown member
		/// writes it.
		/// </summary>
		private object objLastToDraw = null;
		public object LastControlToDraw 
		{
			set{
				objLastToDraw = value;
			}
			get{
				return objLastToDraw;
			}
		}


		/// <summary>
		/// Loads all controls into a smooth listbox.
		/// </summary>
		/// <param name="BaseControl">Base control; specifying null loads the first control of the collection</param>
		/// <param name="smListBox">Smooth listbox to load into; specifying null creates a new one</param>
		/// <returns></returns>
		public Control LoadBegin(Control BaseControl, SmoothListbox smListBox )
		{
			// This runs before the try block, so an empty collection throws
			// ArgumentOutOfRangeException to the caller here.
			if( BaseControl == null)
			{
				UIPropertiesBase objBase = (UIPropertiesBase)this.List[0];
				BaseControl = objBase.Load();
			}
			if( smListBox == null )
			{
				// The cast throws InvalidCastException if the base is not a UIMainLayer, and that
				// exception is not caught.
				smListBox = new SmoothListbox(((UI.UIMainLayer.UIMainLayer)BaseControl).ScrollMethod);
			}
			

			smListBox.Size = BaseControl.Size;
			smListBox.AddBase(BaseControl);

			try
			{
				int index = this.List.Count;
				
					this.objLastToDraw = null;
				{
					index = this.List.Count-1;
					// The loop runs in reverse: with three entries it visits 2, 1, 0, so the first
					// entry added is processed last.
					for( ; 0 <= index; -- index)
					{
						UIPropertiesBase objProp = (UIPropertiesBase)this.List[index];
						Control ctrl = objProp.Load();
						ctrl.Name = ctrl.Name;

						// The type is compared by full name, which keeps the UIMainLayer base out
						// of CurrentLoadedControls.
						if( ctrl.GetType().FullName != typeof( UI.UIMainLayer.UIMainLayer).FullName )
						{
							smListBox.CurrentLoadedControls.Add( ctrl );
						}

						// If no entry has the parent's name, the indexer returns null and the Load
						// call throws; the catch block then ends the whole loop, and the entries
						// that remain are not loaded.
						if( objProp.Parent != string.Empty )
						{
							// This brackets only the parent lookup and load; Taken is their
							// difference in milliseconds from Environment.TickCount.
							PerformanceMonitoring.StartTick = Environment.TickCount;
							
							ctrl.Parent = this[ objProp.Parent ].Load();


							PerformanceMonitoring.EndTick = Environment.TickCount;
							PerformanceMonitoring.Taken = PerformanceMonitoring.EndTick - PerformanceMonitoring.StartTick;
							
							if(((UIControlBase.UIBase)ctrl.Parent).hasUIChildComponent) ctrl.BringToFront();
						}
						else
						{
						}
					}
				}
			}
			catch( System.Exception ex ) 
			{
				// After a failure the listbox is still returned with whatever loaded before the
				// exception.
				Exceptions.HandleException.Process("ControlCollection.cs - LoadBegin() : " + ex.Message);
			}
			smListBox.AddMouseHandler(BaseControl);
			return smListBox;
		}

		/// <summary>
		/// Loads all controls into a new smooth listbox based on the first control.
		/// </summary>
		public Control LoadBegin( )
		{
			// Unlike the other overload, this one always builds its base and listbox from entry 0,
			// and it does so outside the try block.
			UIPropertiesBase objBase = (UIPropertiesBase)this.List[0];
			Control ctrlBase = objBase.Load();
			SmoothListbox smListBox = new SmoothListbox(((UI.UIMainLayer.UIMainLayer)ctrlBase).ScrollMethod);

			try
			{
				int index = this.List.Count;
				
					this.objLastToDraw = null;
				{
					index = this.List.Count-1;
					for( ; 0 <= index; -- index)
					{
						UIPropertiesBase objProp = (UIPropertiesBase)this.List[index];
						Control ctrl = objProp.Load();
						ctrl.Name = ctrl.Name;

						if( ctrl.GetType().FullName != typeof( UI.UIMainLayer.UIMainLayer).FullName )
						{
							smListBox.CurrentLoadedControls.Add( ctrl );
						}

						
						if( objProp.Parent != string.Empty )
						{
							// Scroll layers are found by a substring of the type name. The control
							// is wrapped in a SmoothScrollListbox sized from the entry's
							// _RegionSize, which needs the entry to be a UIScrollLayerProperties.
							// The wrapper, not the control, is parented and tracked, although the
							// control itself was already added to CurrentLoadedControls.
							if ( ctrl.GetType().FullName.IndexOf("UIScrollLayer") != -1 )
							{
								UI.UIScrollLayer.SmoothScrollListbox objSmoothScrollListbox = null;
								objSmoothScrollListbox = new UI.UIScrollLayer.SmoothScrollListbox(((UI.UIScrollLayer.UIScrollLayer)ctrl).ScrollMethod);
								UI.UIScrollLayer.UIScrollLayerProperties objLayer = (UI.UIScrollLayer.UIScrollLayerProperties)objProp;
								objSmoothScrollListbox.Size = objLayer._RegionSize;
								objSmoothScrollListbox.AddItem(ctrl);
								objSmoothScrollListbox.Parent = this[ objProp.Parent ].Load();
								smListBox.CurrentLoadedSmoothScrollListBoxControls.Add( objSmoothScrollListbox );

							}
							else
							{
								ctrl.Parent = this[ objProp.Parent ].Load();

								
								if(((UIControlBase.UIBase)ctrl.Parent).hasUIChildComponent) ctrl.BringToFront();

							}
						}
						else
						{
						}
					}
				}
			}
			catch( System.Exception ex ) 
			{
				Exceptions.HandleException.Process("ControlCollection.cs - LoadBegin() : " + ex.Message);
			}
			// The base is sized and added after the children are attached, whereas the other
			// overload calls AddBase before its loop.
			smListBox.Size = ctrlBase.Size;
			smListBox.AddItem(ctrlBase);
			return smListBox;
		}

		public void VerifyDrawLast()
		{
		}


		
		public  void LoadFinalize()
		{
			try
			{
				int index = this.List.Count-1;

				for( ; 0 <= index; -- index)
				{
					UIPropertiesBase objProp = (UIPropertiesBase)this.List[index];
					((UIControlBase.UIBase)objProp.Load()).UIFinalizePaint();
					// Reload follows UIFinalizePaint for each entry; the first exception stops the
					// rest of the pass.
					objProp.Reload();
				}
			}catch( System.Exception ex ) 
			{
				Exceptions.HandleException.Process("ControlCollection.cs - LoadFinalize() : " + ex.Message);
			}
		}	
		
		public UIPropertiesBase this[ int Index ]
		{
			get
			{
				try
				{
					// An out-of-range index is reported and gives null instead of throwing.
					return (UIPropertiesBase)List[Index];
				}
				catch(System.Exception)
				{
					Exceptions.HandleException.Process("ControlCollection.cs - this return Null");
					return null;
				}
			}
		}

		public UIPropertiesBase this[string ControlName]
		{
			get
			{
				try
				{
					// This is a linear search, so with duplicate names the first entry added wins.
					foreach( UIPropertiesBase objControl in this.List )
					{
						if( objControl.Name == ControlName )
							return objControl;
					}
					return null;
				}
				catch( System.Exception )
				{
					Exceptions.HandleException.Process("ControlCollection.cs - this return Null");
					return null;
				}
			}
		}
	}
}
