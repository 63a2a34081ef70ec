namespace Refactor_Declarations
{
    /// <summary>
    /// How references to an encapsulated field are replaced with the new property.
    /// </summary>
    public enum ReplaceMethod
    {
        None,
        Manual,
        Automatic
    }
}
