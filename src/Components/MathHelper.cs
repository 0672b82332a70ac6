namespace Soccer_World_Cup.Components
{
    public static class MathHelper
    {
        public static double ToRadians(double degrees)
        {
            return degrees * System.Math.PI / 180;
        }
    }
}
