namespace GALVOTIX.Authenticator;

/// <summary>
/// Hands a window's result back to the one that opened it; option tells what the result is
/// (IconWindow: 0 an icon path, 1 an image file).
/// </summary>
public delegate void TaskCompletedCallBack(string result, int option);
