namespace WelbeLio.UserAccountCheck
{
    /// <summary>
    /// Facts about the account the user's process runs under.
    /// </summary>
    public interface IUserAccountCheck
    {
        bool IsGuestAccount();
    }
}
