using System;

namespace Dazzle.Model
{
    /// <summary>
    /// A user signed in to a store; resourceUserID is the user's id at the store.
    /// </summary>
    public class UserLoginEventArgs : EventArgs
    {
        public string resourceUserID { get; set; }
    }
}
