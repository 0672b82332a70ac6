namespace Soccer_World_Cup
{
    public enum MusicState
    {
        Playing,
        FadingIn,
        FadingOut,
        Stopped
    }
}
