/*
 * Event data with no members, so raising the event sends only the signal.
 */
using System;

namespace Cyritor.Events
{
    public class UserUpdatedEventArgs : EventArgs
    {
	}
}
