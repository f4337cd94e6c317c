/// <summary>
/// Status of a game server call as read by UberNet.GetErrorCode: OK when the reply carries no
/// ErrorCode, otherwise the server's code from UberNet.ErrorCodes.
/// </summary>
public enum STATUS
{
    OK = 0,
    SESSIONTICKET_FAILED = UberNet.ErrorCodes.InvalidSession,
    INVALID_ATTACK_ID = UberNet.ErrorCodes.InvalidAttack,
}
