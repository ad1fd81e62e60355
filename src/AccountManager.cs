/*
 * Holds a user name and password given to the constructor. Both CheckUserLogin overloads return 0
 * without reading any credentials.
 */
namespace IIoTEnablement
{
    public class AccountManager
    {
        private string userName;
        private string passwd;
        public AccountManager()
        {

        }

        public int CheckUserLogin(string userName, string passwd)
        {
            int bRet = 0;

            return bRet;
        }
        public AccountManager(string userName, string passwd)
        {
            this.userName = userName;
            this.passwd = passwd;
        }

        public int CheckUserLogin()
        {
            int bRet = 0;
            return bRet;
        }
    }
}
