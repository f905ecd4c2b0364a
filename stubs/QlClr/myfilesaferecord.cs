// Stand-in for the QlClr library's MyFileSafeRecord: one stored file safe of a user.
namespace QlClr
{
    public class MyFileSafeRecord
    {
        public string mPath;
        public byte[] mGuid;
        public bool mBackupPasswordUpdated;
    }
}
