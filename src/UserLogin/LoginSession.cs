/*
 * Holds the login state, shared through Instance; IsLoggedIn turns true once SetUserInfo has
 * parsed a saved line into UserInfo.
 */
namespace MELROLOR.UserLogin
{
    //当前登录状态,由本地保存的 openid|headurl|nickname|type[|stopTime] 行设置
    public class LoginSession
    {
        public static readonly LoginSession Instance = new LoginSession();

        public UserInfoStr UserInfo { get; private set; }

        public bool IsLoggedIn
        {
            get { return UserInfo != null; }
        }

        public void SetUserInfo(string userStr)
        {
            string[] str = userStr.Split('|');
            // A line with fewer than four fields, or a type that is not an integer, throws here
            // and leaves UserInfo unchanged.
            int type = int.Parse(str[3]);
            UserInfo = new UserInfoStr()
            {
                OpenId = str[0],
                HeadUrl = str[1],
                NickName = str[2],
                NailGallery = type,
                XSTK = type,
                StopTime = str.Length > 4 ? str[4] : ""
            };
        }
    }
}
