/// <summary>
/// A static table of output rate values and a two-member filter profile enum.
/// </summary>
public static class XsUtility
{
    public static int[] OutputRate = { 1, 4, 10, 12, 15, 20, 30, 60, 120 };
    public enum FilterProfile
    {
        // 一般
        General = 0,
        Dynamic = 1,
    }
}
