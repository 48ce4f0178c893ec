using System;
namespace Agilent.Instrumentation.Framework.Core
{
    /// <summary>
    /// Singelton class
    /// To enable debug mode, change isDebugMode to true.
    /// </summary>
    public class DebugMode
    {
        /// <summary>
        /// Do not guard against exception and do not write the error messages to file and disable defensive controls. 
        /// Error messages will be display on screen instead.
        /// </summary>
        public bool isOffCustomDraw = false;
        /// <summary>
        /// Allow red menu to go through. Display error on screen instead of write into error.log
        /// </summary>
        public bool isDebugMode = false;
        /// <summary>
        /// Disable Tcp Udp. Only log into tcpudp.log can still work.
        /// </summary>
        public bool isOffTCPUDP = false;
        /// <summary>
        /// Disable write file
        /// </summary>
        public bool isOffWriteFile = false;
        /// <summary>
        /// Disable debug mode and production mode
        /// </summary>
        public bool isProductionMode = false;
        /// <summary>
        /// Bypass selft-test on power up
        /// </summary>
        public bool isBypassSelftest = false;
        /// <summary>
        /// Stress can communication
        /// </summary>
        public bool isStressCanMode = false;
        /// <summary>
        /// Enable error dialog error logging of system CAN data
        /// </summary>
        public bool isEnableErrorDialogSystemCanLog = false;
        /// <summary>
        /// Only turn this on temporary. 
        /// This will dump graphic memory usage during drawing to debug output window in Visual Studio.
        /// Remember to turn this off to see the performance improve a lot.
        /// </summary>
        public bool isShowGraphicMemory = false;

        #region Singleton Implementation
        /// <summary>
        /// Created once when the type initialises. The flags are plain public fields, all false by
        /// default, and are shared by every caller.
        /// </summary>
        private static readonly DebugMode instance = new DebugMode();
        #endregion
        /// <summary>
        /// Private so that Instance is the only object.
        /// </summary>
        private DebugMode()
        {

        }

        public static DebugMode Instance
        {
            get
            {
                return instance;
            }
        }


        /// <summary>
        /// Only use for debugging
        /// </summary>
        /// <remarks>If something screw up, you can use this to dump the memory to figure out where is the memory leak coming from.</remarks>
        private long GraphicMemoryUsed = 0;
        private object thisLock = new object();
        /// <summary>
        /// Updates go through SetGraphicMemory under thisLock. This getter reads without taking the
        /// lock.
        /// </summary>
        public long CurrentGraphicMemory
        {
            get
            {
                return GraphicMemoryUsed;
            }
        }
        /// <summary>
        /// Callers must subtract the same amount they added, or the running total drifts. For
        /// example, adding 4096 and later subtracting 4096 restores the earlier value.
        /// </summary>
        public void SetGraphicMemory(long lngMemory, bool isAdd)
        {
            lock (thisLock)
            {
                if (isAdd)
                {
                    GraphicMemoryUsed += lngMemory;
                }
                else
                {
                    GraphicMemoryUsed -= lngMemory;
                }
            }
        }

        /// <summary>
        /// Force garbage collector to clean up memory.
        /// </summary>
        /// <param name="waitFinalizer">True: wait for garbage collector to finish cleaning, 
        /// False, set to finish cleaning and continue but not to wait for the finalizer.</param>
        /// <remarks>If the memory still there, check if the object implements IDisposable base class and that references to the object are still alive, as remaing in a collection.</remarks>
        public void GC(bool waitFinalizer)
        {
            // Collect first so that unreachable objects have their finalizers queued. Memory freed
            // by those finalizers is reclaimed only by a later collection.
            System.GC.Collect();
            if (waitFinalizer) // wait for .NET finalizers
                System.GC.WaitForPendingFinalizers();
        }
    }   
}
