/*
 * A background thread that collects garbage and runs pending finalizers at a fixed interval, so
 * that plug-in objects that COM clients released are counted down and the server can end.
 */
using System;
using System.Threading;

namespace Garmetec.LNS.Plugin
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class GarbageCollection
    {
        private readonly int _Interval;
        private readonly Thread _Thread;
        private readonly ManualResetEvent _Stop = new ManualResetEvent(false);

        public GarbageCollection(int interval)
        {
            _Interval = interval;
            _Thread = new Thread(Run);
            _Thread.Name = Properties.Resources.IDS_THREAD_NAME_GARBAGE;
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        private void Run()
        {
            // wake every interval until told to stop
            while (!_Stop.WaitOne(_Interval))
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public void StopThread()
        {
            _Stop.Set();
        }

        public bool WaitForThreadToStop()
        {
            return _Thread.Join(10 * _Interval);
        }
    }
}
