namespace ELRITRA
{
    /// <summary>
    /// Debug helpers that scripts import with `using static ELRITRA.Debugging`; none of the
    /// current importers (SlapFestGM, SpawnPoint) calls one yet, so it holds no members.
    /// </summary>
    public static class Debugging
    {
    }
}
