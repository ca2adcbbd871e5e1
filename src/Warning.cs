/// <summary>
/// Warning codes, with DUMMY taking zero so the real warning is one.
/// </summary>
public enum Warning
{
    DUMMY = 0,
    USER_VIEW_USER_REGISTRATION_MAX_COUNT_OVER
}
