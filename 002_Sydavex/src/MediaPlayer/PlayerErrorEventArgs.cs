/*
 * Event data carrying one error message string, stored as given, null included.
 */
using System;

namespace Sydavex.MediaPlayer
{
    public class PlayerErrorEventArgs : EventArgs
    {
        public string Message {get; set;}
        public PlayerErrorEventArgs(string message)
        {
            this.Message = message;
        }
    }
}
