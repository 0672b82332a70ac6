using System;

namespace Soccer_World_Cup
{
    public delegate void HttpResponseCompleteEventHandler(HttpResponseCompleteEventArgs e);

    public class HttpResponseCompleteEventArgs : EventArgs
    {
        #region Properties

        public string Response { get; set; }
        public object Tag { get; set; }
        #endregion
    }
}
