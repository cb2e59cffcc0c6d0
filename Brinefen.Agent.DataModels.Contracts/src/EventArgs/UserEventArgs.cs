/*
 * Event payload carrying a user's id and name as settable properties.
 */
using System;

namespace Brinefen.Agent.DataModels.Contracts.EventArgs
{
    public class UserEventArgs : System.EventArgs
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
