namespace Soccer_World_Cup
{
    public enum GameModes
    {
        GP,
        Practice
    }
}
