namespace Refactor_Declarations
{
    /// <summary>
    /// Where a new member is inserted. The options page names the positions Above, Below and
    /// UsePicker; EncapsulateFieldPlugIn reads the same three as Up, Beyond and AtPoint.
    /// </summary>
    public enum MemberPosition
    {
        Above,
        Below,
        UsePicker,
        Up = Above,
        Beyond = Below,
        AtPoint = UsePicker
    }
}
