/*
 * Creates a hidden native window and raises MessageReceived for each message its window procedure
 * receives, before default handling runs. The handle exists once the constructor returns, so
 * WindowHandle can be handed out as a message target. Handlers added later do not see messages
 * that arrived before they were added.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Linq;

namespace melsaTor
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    class MessageHandler : NativeWindow
    {
        internal MessageHandler()
        {
            // create the handle
            CreateParams cp = new CreateParams();
            cp.Caption = "melsaTorHandle";
            CreateHandle(cp);
        }
        // the handle
        public IntPtr WindowHandle
        {
            get { return this.Handle; }
        }

        // forward this event
        private event EventHandler<MsgEventArgs> messageReceived;

        public event EventHandler<MsgEventArgs> MessageReceived
        {
            add
            {
                // A repeated subscription of an equal delegate is ignored, so that handler is
                // called once per message.
                if (this.messageReceived == null ||
                    !this.messageReceived.GetInvocationList().Contains(value))
                {
                    this.messageReceived += value;
                }
            }
            remove
            {
                // Removing a handler that was never added leaves the list unchanged.
                this.messageReceived -= value;
            }
        }

        // override WndProc to receive all messages
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // fire MessageReceived event 
            if (this.messageReceived != null)
                this.messageReceived(this, new MsgEventArgs(m));
            // Call base class
            base.WndProc(ref m);
        }
    }

    // the EventArgs class that also holds the message received
    class MsgEventArgs : EventArgs
    {
        /// <summary>
        /// Holds a copy of the message struct, so a handler that changes it does not change what
        /// base WndProc receives.
        /// </summary>
        internal Message msg;
        internal MsgEventArgs(Message Msg)
        {
            this.msg = Msg;
        }
    }
}
