/*
 * Callback signature carrying a login success flag and an error message string.
 */
namespace Twitter.TwitterWrapperDelegates
{
    public delegate void LoginDelegate(bool success, string errorMessage);
}
