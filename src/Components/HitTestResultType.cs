namespace Soccer_World_Cup.Components
{
    public enum HitTestResultType
    {
        None,
        Grass,
        Road
    }
}
