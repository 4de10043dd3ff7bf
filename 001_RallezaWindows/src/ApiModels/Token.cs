namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// The identity server's access token; ExpiresIn is in seconds.
    /// </summary>
    public class Token
    {
        public string AccessToken { get; set; }

        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// Outcome of a sign-in; every value but Success refuses it.
    /// </summary>
    public enum TokenResultCode
    {
        Success,
        IncorrectPassword,
        UserIsDeleted,
        UserIsNotMemberOfAnyCompany,
        UserCantTrackTime,
        CompanyHold,
        Unknown
    }
}
