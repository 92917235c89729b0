/*
 * Exposes static events for users being added or deleted. The raise methods call the subscribers
 * with the given sender and arguments and do nothing when no handler is attached.
 */
using System;

namespace telvatec.SmartEngine.Security
{
    public class MembershipController
    {
        public static event EventHandler<EventArgs> UserAdded;
        public static void OnUserAdded(object sender,EventArgs arg)
        {
            if (UserAdded != null )
            {
                UserAdded(sender, arg); 
            }
        }

        public static event EventHandler<EventArgs> UserDeleted;
        public static void OnUserDeleted(object sender, EventArgs arg)
        {
            if (UserDeleted != null)
            {
                UserDeleted(sender, arg);
            }
        }

    }
}
