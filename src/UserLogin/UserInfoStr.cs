/*
 * Plain data holder for the logged-in user, filled by LoginSession.SetUserInfo from one saved
 * line.
 */
namespace MELROLOR.UserLogin
{
    //用户信息,账户类型同时记在 NailGallery 与 XSTK 上(Subscriber 读取)
    public class UserInfoStr
    {
        public string OpenId { get; set; }
        public string HeadUrl { get; set; }
        public string NickName { get; set; }
        public int NailGallery { get; set; }
        public int XSTK { get; set; }
        public string StopTime { get; set; }
    }
}
