/*
 * Delegate types for a login result callback and for receiving a user's image texture.
 */
namespace GaldaDex.FacebookWrapperDelegates
{
    public delegate void LoginDelegate(bool success, string errorMessage);
    public delegate void ImageDelegate(string userId, UnityEngine.Texture2D image);
}
