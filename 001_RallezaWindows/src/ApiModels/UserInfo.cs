namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// The signed-in user: UserName is the e-mail.
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }

        public string FullName { get; set; }
    }
}
