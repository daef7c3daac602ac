/*
 * Event data carrying a message text and any extra arguments passed through params, stored as
 * given.
 */
using System;

namespace Nordetra.Views.Main
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }
        public object[] Params { get; set; }

        public MessageEventArgs(string v, params object[] args)
        {
            Message = v;
            Params = args;
        }
    }
}
