/*
 * Attaches or detaches mouse handlers, and optionally a KeyDown handler, on a WinForms control and
 * all of its descendants, and converts a point from a control's coordinates into coordinates
 * relative to one of its ancestors. SetHandlers descends recursively through Controls but does not
 * enter children of the two smooth listbox types. RemoveHandlers descends into every child with no
 * exceptions.
 */
namespace Agilent.Instrumentation.Framework.Core.UI.UIMainLayer
{
    using System.Windows.Forms;

    using SmoothListbox = Agilent.Instrumentation.Framework.Core.UI.UISmoothLayer.SmoothListbox;
    using SmoothScrollListbox = Agilent.Instrumentation.Framework.Core.UI.UIScrollLayer.SmoothScrollListbox;

    public static class Utils
    {
        public static void SetHandlers(
            Control control,
            MouseEventHandler mouseDownEventHandler,
            MouseEventHandler mouseUpEventHandler,
            MouseEventHandler mouseMoveEventHandler)
        {
            // Unsubscribing before subscribing means a repeated call leaves one subscription per
            // handler instead of stacking duplicates, since removing a delegate that is not
            // attached does nothing.
            control.MouseDown -= mouseDownEventHandler;
            control.MouseUp -= mouseUpEventHandler;
            control.MouseMove -= mouseMoveEventHandler;

            control.MouseDown += mouseDownEventHandler;
            control.MouseUp += mouseUpEventHandler;
            control.MouseMove += mouseMoveEventHandler;

            foreach (Control childControl in control.Controls)
            {
                var fullName = childControl.GetType().FullName;

                // Comparing full type names matches only these exact types, so a subclass of
                // either listbox is still walked; a matched child and its whole subtree receive no
                // handlers.
                if (fullName == typeof(SmoothListbox).FullName)
                {
                    //// SmoothListbox is not supporting MouseDown!
                    continue;
                }

                if (fullName == typeof(SmoothScrollListbox).FullName)
                {
                    continue;
                }

                SetHandlers(childControl, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
            }
        }

        /// <summary>
        /// Same walk and skip rules as the mouse-only overload, with KeyDown also bound at every
        /// visited control.
        /// </summary>
        public static void SetHandlers(
            Control control,
            MouseEventHandler mouseDownEventHandler,
            MouseEventHandler mouseUpEventHandler,
            MouseEventHandler mouseMoveEventHandler,
            KeyEventHandler keyEventHandler)
        {
            control.MouseDown -= mouseDownEventHandler;
            control.MouseUp -= mouseUpEventHandler;
            control.MouseMove -= mouseMoveEventHandler;
            // KeyDown is removed in the same pass so that repeated calls cannot double-subscribe
            // it.
            control.KeyDown -= keyEventHandler;

            control.MouseDown += mouseDownEventHandler;
            control.MouseUp += mouseUpEventHandler;
            control.MouseMove += mouseMoveEventHandler;
            control.KeyDown += keyEventHandler;

            foreach (Control childControl in control.Controls)
            {
                var fullName = childControl.GetType().FullName;

                if (fullName == typeof(SmoothListbox).FullName)
                {
                    //// SmoothListbox is not supporting MouseDown!
                    continue;
                }

                if (fullName == typeof(SmoothScrollListbox).FullName)
                {
                    continue;
                }

                SetHandlers(
                    childControl,
                    mouseDownEventHandler,
                    mouseUpEventHandler,
                    mouseMoveEventHandler,
                    keyEventHandler);
            }
        }

        /// <summary>
        /// No listbox types are skipped here, so detaching also reaches controls that SetHandlers
        /// never bound, where the removal does nothing.
        /// </summary>
        public static void RemoveHandlers(
            Control control,
            MouseEventHandler mouseDownEventHandler,
            MouseEventHandler mouseUpEventHandler,
            MouseEventHandler mouseMoveEventHandler)
        {
            control.MouseDown -= mouseDownEventHandler;
            control.MouseUp -= mouseUpEventHandler;
            control.MouseMove -= mouseMoveEventHandler;

            foreach (Control childControl in control.Controls)
            {
                RemoveHandlers(childControl, mouseDownEventHandler, mouseUpEventHandler, mouseMoveEventHandler);
            }
        }

        public static void RemoveHandlers(
            Control control,
            MouseEventHandler mouseDownEventHandler,
            MouseEventHandler mouseUpEventHandler,
            MouseEventHandler mouseMoveEventHandler,
            KeyEventHandler keyEventHandler)
        {
            // The handlers passed in must be the same delegates that were attached, or the removal
            // has no effect.
            control.MouseDown -= mouseDownEventHandler;
            control.MouseUp -= mouseUpEventHandler;
            control.MouseMove -= mouseMoveEventHandler;
            control.KeyDown -= keyEventHandler;

            foreach (Control childControl in control.Controls)
            {
                RemoveHandlers(
                    childControl,
                    mouseDownEventHandler,
                    mouseUpEventHandler,
                    mouseMoveEventHandler,
                    keyEventHandler);
            }
        }
        
        /// <summary>
        /// Adds the Left and Top of sourceControl and of each ancestor up to, but not including,
        /// rootControl, then adds the point. Example: the source is at (10,5) inside a panel at
        /// (20,30) whose parent is the root, and the point is (3,4), giving (10+20+3, 5+30+4) =
        /// (33,39). If sourceControl is rootControl, the point is returned unchanged.
        /// </summary>
        public static System.Drawing.Point GetAbsolute(
            System.Drawing.Point point,
            Control sourceControl,
            Control rootControl)
        {
            var absolutePoint = new System.Drawing.Point();

            for (var v = sourceControl; v != rootControl; v = v.Parent)
            {
                // When rootControl is not an ancestor, the walk runs out of parents and stops
                // here, after the offsets of the whole chain have been added.
                if (v == null)
                {
                    break;
                }

                absolutePoint.Offset(v.Left, v.Top);
            }

            absolutePoint.Offset(point.X, point.Y);

            return absolutePoint;
        }
    }
}
