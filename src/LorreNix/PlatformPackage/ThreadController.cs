using System.Threading;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Holds one worker thread on its own child object. The thread is aborted by StopThread, and
    /// when the object is destroyed, which happens when its scene is unloaded and when the
    /// application really quits. It is not aborted on OnApplicationQuit: quitting first asks the
    /// devices, and a device refuses while its state machine still runs on this thread to park
    /// the seat or stop the plates.
    /// </summary>
    public class ThreadController : MonoBehaviour
    {
        public delegate void ThreadAction();

        private Thread _thread;

        public static ThreadController Instantiate(Transform parent, string name)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent);
            return gameObject.AddComponent<ThreadController>();
        }

        /// <summary>
        /// Runs threadAction on a new thread, then onFinished (when given) on the same thread once
        /// threadAction returns.
        /// </summary>
        public void StartThread(ThreadAction threadAction, ThreadAction onFinished, bool isBackground)
        {
            _thread = new Thread(() =>
            {
                threadAction();
                if (onFinished != null)
                    onFinished();
            });
            _thread.IsBackground = isBackground;
            _thread.Start();
        }

        public bool IsRunning()
        {
            Thread thread = _thread;
            return thread != null && thread.IsAlive;
        }

        public void StopThread()
        {
            Thread thread = _thread;
            _thread = null;
            if (thread != null && thread.IsAlive)
                thread.Abort();
        }

        private void OnDestroy()
        {
            StopThread();
        }
    }
}
