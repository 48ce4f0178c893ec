using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.Instrumentation.Framework.Core.UI.UITitleLayer;

namespace Agilent.Instrumentation.Framework.UI.UIAnimation
{
    /// <summary>
    /// A layer that steps through its frame pictures while it is visible and enabled.
    /// </summary>
    public class UIAnimation : Agilent.Instrumentation.Framework.UI.UILayer.UILayer
    {
        private List<LPicture> m_Frames;
        private List<LPicture> m_Pictures;
        private int m_Frame = 0;
        private Timer m_Timer = new Timer();

        public UIAnimation(UIAnimationProperties p)
            : base(p)
        {
            m_Pictures = p.LayerPictures;
            // Non-background pictures are the frames. They are taken out of the drawn list, and
            // only the current one is added back, at the end.
            m_Frames = m_Pictures.FindAll(delegate(LPicture picture) { return !picture.IsBackground; });
            m_Pictures.RemoveAll(delegate(LPicture picture) { return !picture.IsBackground; });
            if (m_Frames.Count > 0)
            {
                m_Pictures.Add(m_Frames[0]);
            }
            // Timer.Interval must be positive, so 0 or less becomes 1 ms.
            m_Timer.Interval = Math.Max(1, p.Interval);
            m_Timer.Tick += new EventHandler(Timer_Tick);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // With one frame or none there is nothing to step through.
            if (m_Frames.Count < 2)
            {
                return;
            }
            m_Pictures.Remove(m_Frames[m_Frame]);
            // Wraps round: with 3 frames the order is 0, 1, 2, 0.
            m_Frame = (m_Frame + 1) % m_Frames.Count;
            m_Pictures.Add(m_Frames[m_Frame]);
            Redraw();
        }

        private void UpdateTimer()
        {
            // Ticks only while visible and enabled, and only with two or more frames.
            m_Timer.Enabled = Visible && Enabled && m_Frames.Count > 1;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateTimer();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            UpdateTimer();
        }

        protected override void UIBaseDisposing()
        {
            m_Timer.Enabled = false;
            // Stopped and unhooked before disposal, so no tick reaches a disposed layer.
            m_Timer.Tick -= new EventHandler(Timer_Tick);
            m_Timer.Dispose();
            base.UIBaseDisposing();
        }
    }
}
