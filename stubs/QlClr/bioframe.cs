// Stand-in for the fingerprint part of the QlClr library: the fingerprint sign-in is not rebuilt,
// it always identifies the user logged on to Windows.
using System;

namespace QlClr
{
    public class BioFrame
    {
        // One object for the logged-on user, so that pages may compare users by reference.
        private static readonly User _currentUser = new User(Environment.UserName);

        public User CurrentUser
        {
            get { return _currentUser; }
        }
    }

    public class User
    {
        private string _name;

        public User(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        public IdentifiedUser Verify()
        {
            return new IdentifiedUser(this);
        }
    }
}
