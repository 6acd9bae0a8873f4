/*
 * Carries no data; raising the event is the whole signal.
 */
using System;

namespace Cyritor.Events
{
    public class UserUpdateEventArgs : EventArgs
    {
        public UserUpdateEventArgs()
        {
            
        }
    }
}
