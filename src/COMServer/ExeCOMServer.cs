/*
 * Hosts a COM class object in an out-of-process server and keeps the process alive by pumping
 * Windows messages until its lock count drops to zero. Run registers the class factory suspended,
 * resumes it, records the calling thread's id and starts a periodic garbage collection timer, then
 * blocks in the message loop. Lock and Unlock change a shared counter with interlocked operations,
 * and the Unlock that brings it to zero posts WM_QUIT to the thread recorded in Run, which ends
 * the loop. Teardown then revokes the registration, stops the timer and pauses briefly before Run
 * returns.
 */
using System;
using System.Threading;

namespace melsaTor.COMServer
{
    internal sealed class ExeCOMServer
    {
        /// <summary>
        /// Registration cookie from CoRegisterClassObject; zero means there is nothing to revoke.
        /// </summary>
        private uint _cookieSimpleObj;
        private Object syncRoot = new object();
        /// <summary>
        /// Set under syncRoot so only one Run call enters registration and the message loop at a
        /// time.
        /// </summary>
        private bool _bRunning = false;
        /// <summary>
        /// Thread that runs the message loop; Unlock posts WM_QUIT here, so the value only means
        /// something after PreMessageLoop has set it.
        /// </summary>
        private uint _nMainThreadID = 0;
        private int _nLockCnt = 0;
        /// <summary>
        /// Created eagerly as the single instance; the private constructor keeps other code from
        /// making more.
        /// </summary>
        private static ExeCOMServer _instance = new ExeCOMServer();
        private Timer _gcTimer = null;

        public static ExeCOMServer Instance
        {
            get
            {
                return _instance;
            }
        }

        private ExeCOMServer()
        {
        }

        private static void GarbageCollect(object stateInfo)
        {
            GC.Collect();
        }

        private void PreMessageLoop()
        {
            Guid myApp = new Guid("0E52FED9-6FFE-4037-833E-57C838622203");

            // REGCLS.SUSPENDED keeps clients from activating the object until CoResumeClassObjects
            // below, and MULTIPLEUSE lets one class object serve every client.
            int hr = COMNative.CoRegisterClassObject(ref myApp,
                                                     new ApplicationObjectClassFactory(),
                                                     CLSCTX.LOCAL_SERVER,
                                                     REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED,//use suspend/resume to allow
                                                     out _cookieSimpleObj);               //registration of multiple
                                                                                          //class objects
            if (0 != hr)
                throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + hr.ToString("X"));
            

            hr = COMNative.CoResumeClassObjects();

            if (0 != hr)
            {
                // Revokes the registration made above before throwing, so a failed start does not
                // leave a class object registered.
                if (0 != _cookieSimpleObj)
                    COMNative.CoRevokeClassObject(_cookieSimpleObj);
                
                throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + hr.ToString("X"));
            }

            _nMainThreadID = NativeMethod.GetCurrentThreadId();

            // Each run starts at zero, so locks from an earlier run do not carry over.
            _nLockCnt = 0;

            // call garbage collect every 5 seconds
            _gcTimer = new Timer(GarbageCollect, null, 5000, 5000);
        }

        private void RunMessageLoop()
        {
            MSG msg;
            // GetMessage returns false once WM_QUIT arrives, which is how Unlock ends this loop.
            while (NativeMethod.GetMessage(out msg, System.IntPtr.Zero, 0, 0))
            {
                NativeMethod.TranslateMessage(ref msg);
                NativeMethod.DispatchMessage(ref msg);
            }
        }

        private void PostMessageLoop()
        {
            if (0 != _cookieSimpleObj)
                COMNative.CoRevokeClassObject(_cookieSimpleObj);

            if (_gcTimer != null) _gcTimer.Dispose();

            //sleep for 1 seconds to let any inflight calls return
            Thread.Sleep(1000);
        }

        public void Run()
        {
            lock (syncRoot)
            {
                if (_bRunning)
                    return;

                _bRunning = true;
            }

            try
            {
                PreMessageLoop();
                // The inner finally revokes registration even when the loop throws; the outer one
                // clears _bRunning so Run can be called again.
                try
                {
                    RunMessageLoop();
                }
                finally
                {
                    PostMessageLoop();
                }
            }
            finally
            {
                _bRunning = false;
            }
        }

        public int Lock()
        {
            return Interlocked.Increment(ref _nLockCnt);
        }

        public int Unlock()
        {
            // Example: after two Lock calls the count is 2; the first Unlock returns 1, and the
            // second returns 0 and posts WM_QUIT to the loop thread.
            int nLockCnt = Interlocked.Decrement(ref _nLockCnt);
            if (nLockCnt == 0)
            {
                NativeMethod.PostThreadMessage(_nMainThreadID, NativeMethod.WM_QUIT, System.UIntPtr.Zero, System.IntPtr.Zero);
            }

            return nLockCnt;
        }

        public int GetLockCount()
        {
            return _nLockCnt;
        }
    }
}
