// Stand-in for the maker's application framework I4Framework: the event data of the host's start-up
// statuses (I4EventInitialize) and of the parts' own failure events.
using System;
using I4Framework.Define;

namespace I4Framework
{
    public class I4EventArgs : EventArgs
    {
        public I4EventArgs(Status status, object data = null)
        {
            Status = status;
            Data = data;
        }

        public Status Status { get; private set; }

        public object Data { get; private set; }
    }
}
