/*
 * Keeps a bounded history of SmoothListbox screens with the newest at index 0, so Push, Pop and
 * Peek all work at the front. When Push finds the list full, the oldest entry at the end is
 * dropped. Unless its app is a singleton form, that entry's layer, plugin and controls are torn
 * down, and Clear applies the same teardown to every entry. Pushes that do not tear down an
 * evicted entry release the incoming item's background images instead.
 */
using System;
using System.Collections.Generic;

using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer;
using Agilent.Instrumentation.Framework.Core.UI.UIMainLayer;
using Agilent.Instrumentation.Framework.Core.App;

namespace Agilent.Instrumentation.Framework.Core.HistoryStack
{
    class LimitedStack
    {
        private int m_MaxSize = 0;
        private List<SmoothListbox> m_Stack = null;
        public int Count
        {
            get { return m_Stack.Count; }
        }

        /// <summary>
        /// Push needs maxSize of at least one; with zero, the first Push reaches RemoveAt(-1),
        /// which throws outside the try.
        /// </summary>
        public LimitedStack(int maxSize)
        {
            m_MaxSize = maxSize;
            m_Stack = new List<SmoothListbox>(maxSize);
        }

        public void Push(SmoothListbox item)
        {
            if (m_Stack.Count == m_MaxSize)
            {
                //pop the last item in stack
                try
                {
                    SmoothListbox buff = m_Stack[m_Stack.Count - 1];
                    // Apps is keyed by the listbox's Name; a singleton-form screen is only dropped
                    // from the list here, not disposed.
                    if (!Core.App.AppLoader.Apps[buff.Name].SingletonForm)
                    {
                        // Teardown order: detach the main layer, notify the plugin, dispose and
                        // clear the loaded controls, release the layer, then detach and dispose
                        // the listbox. Each cast expects the first child's first child to be a
                        // UIMainLayer.
                        buff.RemoveItem((UIMainLayer)buff.Controls[0].Controls[0]);
                        ((AppBase)buff.PluginClass).OnDispose();
                        buff.CurrentLoadedControls.DisposeControls();
                        buff.CurrentLoadedControls.ClearControls();
                        ((UIMainLayer)buff.Controls[0].Controls[0]).DisposeBase();
                        buff.Parent = null;
                        buff.Dispose();
                    }
                    else
                    {
                        ((UIMainLayer)item.Controls[0].Controls[0]).DisposeBackgroundImage();
                        item.CurrentLoadedControls.DisposeUILayerBackground();
                    }
                }
                catch (Exception ex)
                {
                    HandleException.Process("Limited Stack.cs - Dispose Object during Push : " + ex.Message);
                }
                // Runs even when teardown failed, so the size limit still holds.
                m_Stack.RemoveAt(m_Stack.Count - 1);
            }
            else
            {
                ((UIMainLayer)item.Controls[0].Controls[0]).DisposeBackgroundImage();
                item.CurrentLoadedControls.DisposeUILayerBackground();
            }
            m_Stack.Insert(0, item);
        }

        public SmoothListbox Pop()
        {            
            if (m_Stack.Count > 0)
            {
                SmoothListbox obj = m_Stack[0];
                m_Stack.RemoveAt(0);
                return obj;
            }
            else
            {
                // An empty stack is reported rather than thrown, and null comes back, so callers
                // must check the result.
                HandleException.Process("Stack is empty.");
                return null;
            }            
        }
        public SmoothListbox Peek()
        {
            if (m_Stack.Count > 0)
            {
                return m_Stack[0];
            }
            else
            {
                HandleException.Process("Stack is empty.");
                return null;
            }            
        }

        /// <summary>
        /// Each entry's teardown has its own try, so one failure does not stop the rest;
        /// singleton-form entries are only removed from the list.
        /// </summary>
        public void Clear()
        {
            foreach (SmoothListbox buff in m_Stack)
            {
                if (!Core.App.AppLoader.Apps[buff.Name].SingletonForm)
                {
                    try
                    {                        
                        buff.RemoveItem((UIMainLayer)buff.Controls[0].Controls[0]);
                        ((AppBase)buff.PluginClass).OnDispose();
                        buff.CurrentLoadedControls.DisposeControls();
                        buff.CurrentLoadedControls.ClearControls();
                        ((UIMainLayer)buff.Controls[0].Controls[0]).DisposeBase();
                        buff.Parent = null;
                        buff.Dispose();
                    }
                    catch (Exception ex)
                    {
                        HandleException.Process("Limited Stack.cs - Dispose Object during Clear All" , ex);
                    }
                }
            }

            m_Stack.Clear();
        }

    }
}
